// Stand-in for the host program's navigator tree, which cannot be had here: a kernel, its
// navigator with its structures (views), and the nodes of each structure.
using System.Collections;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.PCMInterfaces
{
  public interface IPCMNavigatorStructureObject
  {
    DataStructureObject Dso { get; }
    DataStructureType StructureType { get; }
    PCMObjectType PCMObjectType { get; }
    PCMKernel Kernel { get; }
    IPCMNavigatorStructureObject GetParent();
    IPCMNavigatorStructureObject[] GetAllNodesOnObject();
  }

  public interface IPCMNavigatorStructure
  {
    DataStructureType StructureType { get; }
    IPCMNavigatorStructureObject GetObject(DataStructureObject dso);
  }

  /// <summary>
  /// The object type of a node, such as a device's type name.
  /// </summary>
  public class PCMObjectType
  {
    private string name;

    public PCMObjectType(string name)
    {
      this.name = name;
    }

    public string Name
    {
      get { return this.name; }
    }
  }

  public class PCMKernel
  {
    private PCMNavigator navigator = new PCMNavigator();

    public PCMNavigator Navigator
    {
      get { return this.navigator; }
    }
  }

  /// <summary>
  /// Holds the structures of the kernel and which of them is active.
  /// </summary>
  public class PCMNavigator
  {
    internal ArrayList structures = new ArrayList();
    private DataStructureType activeStructure = DataStructureType.Configuration;

    public DataStructureType ActiveStructure
    {
      get { return this.activeStructure; }
      set { this.activeStructure = value; }
    }

    public IPCMNavigatorStructure[] GetStructures()
    {
      return (IPCMNavigatorStructure[]) this.structures.ToArray(typeof(IPCMNavigatorStructure));
    }
  }
}
