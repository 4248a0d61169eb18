// Stand-in for the host program's parameter data server and its parameters, which cannot be had
// here: a server that finds the parameters registered on it, and stored and edited parameters
// whose values can be set, raising their change events.
using System;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
  /// <summary>
  /// Finds a parameter by its owner node and native name, and throws when it has none.
  /// </summary>
  public class PCMParameterDataServer : IParameterDataServer
  {
    internal ArrayList parameters = new ArrayList();

    public IParameter GetParameter(IPCMNavigatorStructureObject owner, string nativeName)
    {
      foreach (StoredParameter parameter in this.parameters)
      {
        if (parameter.Owner == owner && parameter.NativeName == nativeName)
          return parameter;
      }
      throw new ArgumentException("No parameter " + nativeName + " on this object.");
    }

    /// <summary>
    /// A stored parameter found under the name is no edited one, and the cast throws.
    /// </summary>
    public IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject owner, string nativeName)
    {
      return (IEditedParameter) this.GetParameter(owner, nativeName);
    }
  }

  /// <summary>
  /// A stored parameter. A new one is registered on its server under its owner and native name.
  /// </summary>
  public class StoredParameter : IParameter
  {
    private PCMParameterDataServer server;
    private IPCMNavigatorStructureObject owner;
    private string nativeName;
    private object value;
    private IParameterTypeData typeData;

    public event ParameterEventHandler parameterChanged;

    public StoredParameter(PCMParameterDataServer server, IPCMNavigatorStructureObject owner, string nativeName, object value)
    {
      this.server = server;
      this.owner = owner;
      this.nativeName = nativeName;
      this.value = value;
      server.parameters.Add(this);
    }

    public string NativeName
    {
      get { return this.nativeName; }
    }

    public IPCMNavigatorStructureObject Owner
    {
      get { return this.owner; }
    }

    public IParameterDataServer ParameterDataServer
    {
      get { return this.server; }
    }

    public IParameterTypeData TypeData
    {
      get { return this.typeData; }
      set { this.typeData = value; }
    }

    public object GetValue()
    {
      return this.value;
    }

    /// <summary>
    /// Sets the value, then raises the change event with the old and the new value.
    /// </summary>
    public void SetValue(object newValue, string userName, string machineName)
    {
      object oldValue = this.value;
      this.value = newValue;
      this.OnChanged(oldValue, newValue, userName, machineName);
    }

    protected virtual void OnChanged(object oldValue, object newValue, string userName, string machineName)
    {
      if (this.parameterChanged != null)
        this.parameterChanged(this.nativeName, this.owner, oldValue, newValue, userName, machineName);
    }
  }

  /// <summary>
  /// An edited parameter: its value changes raise editedParameterChanged.
  /// </summary>
  public class EditedParameter : StoredParameter, IEditedParameter
  {
    public event EditedParameterEventHandler editedParameterChanged;

    public EditedParameter(PCMParameterDataServer server, IPCMNavigatorStructureObject owner, string nativeName, object value)
      : base(server, owner, nativeName, value)
    {
    }

    protected override void OnChanged(object oldValue, object newValue, string userName, string machineName)
    {
      if (this.editedParameterChanged != null)
        this.editedParameterChanged(this.NativeName, this.Owner, oldValue, newValue, userName, machineName);
    }
  }
}
