// Stand-in for the host program's parameter interfaces and types, which cannot be had here. PST
// implements IParameterTypeData_v11 and IParameterMenu; the host hands in the rest.
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
  public delegate void TypeDataEventHandler(IParameterTypeData typeData, string changeCausedBy);

  public delegate void ParameterEventHandler(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string machineName);

  public delegate void EditedParameterEventHandler(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string machineName);

  public enum ParameterType
  {
    NUMERICAL,
    STRING,
    SINGLECHOICE,
    MULTICHOICE,
    DATETIME
  }

  public enum ParameterCategory
  {
    basic,
    advanced,
    expert
  }

  public enum IEDAccess
  {
    NONE,
    READ,
    WRITE,
    READWRITE
  }

  public enum PresentationFormat
  {
    USER,
    PRIMARY,
    SECONDARY,
    PERCENT
  }

  public enum ParameterFunction
  {
    Setting,
    IOData,
    Recorded
  }

  /// <summary>
  /// The access of one category of users to a setting.
  /// </summary>
  public class ParameterAccess
  {
    private ParameterCategory category;
    private IEDAccess access;
    private bool enabled;

    public ParameterAccess(ParameterCategory category, IEDAccess access, bool enabled)
    {
      this.category = category;
      this.access = access;
      this.enabled = enabled;
    }

    public ParameterCategory Category
    {
      get { return this.category; }
    }

    public IEDAccess Access
    {
      get { return this.access; }
    }

    public bool Enabled
    {
      get { return this.enabled; }
    }
  }

  /// <summary>
  /// One choice of a setting: its text and its value.
  /// </summary>
  public class ListElement
  {
    private string text;
    private long value;

    public ListElement(string text, long value)
    {
      this.text = text;
      this.value = value;
    }

    public string Text
    {
      get { return this.text; }
    }

    public long Value
    {
      get { return this.value; }
    }
  }

  public interface IParameterDataServer
  {
    IParameter GetParameter(IPCMNavigatorStructureObject owner, string nativeName);
    IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject owner, string nativeName);
  }

  public interface IParameter
  {
    event ParameterEventHandler parameterChanged;
    IPCMNavigatorStructureObject Owner { get; }
    IParameterDataServer ParameterDataServer { get; }
    IParameterTypeData TypeData { get; set; }
    object GetValue();
  }

  public interface IEditedParameter : IParameter
  {
    event EditedParameterEventHandler editedParameterChanged;
  }

  public interface IParameterTypeData
  {
    event TypeDataEventHandler typeDataChanged;
    IParameter Parameter { get; set; }
    string NativeName { get; }
    string IEC61850Name { get; }
    string Caption { get; }
    string Description { get; }
    object DefaultValue { get; }
    ParameterType Type { get; }
    string Unit { get; }
    ParameterAccess[] Access { get; }
    string Format { get; }
    double MinimumValue { get; }
    double MaximumValue { get; }
    PresentationFormat NativeReperesentation { get; }
    string OnlineHelpReference { get; }
    double Step { get; }
    bool PassWordProtected { get; }
    ListElement[] ValueChoice { get; }
  }

  public interface IParameterTypeData_v11 : IParameterTypeData
  {
    ParameterFunction Category { get; }
  }

  public interface IParameterMenu
  {
    string Name { get; }
    string Caption { get; }
    string LinkedParameter { get; }
    IParameterMenu Parent { get; }
    IParameterMenu[] Menus { get; }
  }
}
