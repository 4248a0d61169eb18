using System.Resources;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using PST;

namespace PST.Tests
{
  /// <summary>
  /// The host's part for the tests: a device with two functions under a root, in the
  /// Configuration structure, and a data server. Settings are joined as the host joins them.
  /// </summary>
  internal class TestHost
  {
    public PCMParameterDataServer Server = new PCMParameterDataServer();
    public PCMNavigatorStructureObject Root;
    public PCMNavigatorStructureObject Function;
    public PCMNavigatorStructureObject OtherFunction;
    private PCMNavigatorStructure structure = new PCMNavigatorStructure(new PCMKernel(), DataStructureType.Configuration);

    public TestHost(string deviceType)
    {
      this.Root = this.Node(null, DataStructureObjectType.GLOBALROOT, "Root");
      PCMNavigatorStructureObject device = this.Node(this.Root, DataStructureObjectType.IED, deviceType);
      this.Function = this.Node(device, DataStructureObjectType.FUNCTION, "PHLPTOC");
      this.OtherFunction = this.Node(device, DataStructureObjectType.FUNCTION, "PHIPTOC");
    }

    public PCMNavigatorStructureObject Node(PCMNavigatorStructureObject parent, DataStructureObjectType type, string typeName)
    {
      return new PCMNavigatorStructureObject(this.structure, parent, new DataStructureObject(type, DataStructureType.Configuration), typeName);
    }

    /// <summary>
    /// Registers the setting on the owner, then hands it its type data, built from a definition,
    /// and hands the type data its parameter.
    /// </summary>
    public StoredParameter Add(PCMNavigatorStructureObject owner, bool edited, string name, object value, string definition, ResourceManager texts = null)
    {
      string fragment = "<commonSA:Parameter xmlns:commonSA=\"urn:test\" name=\"" + name + "\">\n<commonSA:AttributeName>" + name + "</commonSA:AttributeName>\n" + definition + "\n</commonSA:Parameter>";
      string cases = (fragment.Split("<commonSA:Case>").Length - 1).ToString();
      StoredParameter parameter = edited ? new EditedParameter(this.Server, owner, name, value) : new StoredParameter(this.Server, owner, name, value);
      parameter.TypeData = new ParameterData(cases, fragment, texts);
      parameter.TypeData.Parameter = parameter;
      return parameter;
    }
  }
}
