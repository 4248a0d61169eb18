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

  /// <summary>
  /// One structure (view) of the navigator. It finds its node for a data object, so the same
  /// object can stand in several structures.
  /// </summary>
  public class PCMNavigatorStructure : IPCMNavigatorStructure
  {
    internal ArrayList objects = new ArrayList();
    private PCMKernel kernel;
    private DataStructureType structureType;

    public PCMNavigatorStructure(PCMKernel kernel, DataStructureType structureType)
    {
      this.kernel = kernel;
      this.structureType = structureType;
      kernel.Navigator.structures.Add(this);
    }

    public PCMKernel Kernel
    {
      get { return this.kernel; }
    }

    public DataStructureType StructureType
    {
      get { return this.structureType; }
    }

    public IPCMNavigatorStructureObject GetObject(DataStructureObject dso)
    {
      foreach (IPCMNavigatorStructureObject nso in this.objects)
      {
        if (nso.Dso == dso)
          return nso;
      }
      return null;
    }
  }

  /// <summary>
  /// A node of a structure: its data object, its object type, its parent and its children. A new
  /// node joins its structure and its parent's children.
  /// </summary>
  public class PCMNavigatorStructureObject : IPCMNavigatorStructureObject
  {
    private ArrayList children = new ArrayList();
    private PCMNavigatorStructure structure;
    private PCMNavigatorStructureObject parent;
    private DataStructureObject dso;
    private PCMObjectType objectType;

    public PCMNavigatorStructureObject(PCMNavigatorStructure structure, PCMNavigatorStructureObject parent, DataStructureObject dso, string objectTypeName)
    {
      this.structure = structure;
      this.parent = parent;
      this.dso = dso;
      this.objectType = new PCMObjectType(objectTypeName);
      structure.objects.Add(this);
      if (parent != null)
        parent.children.Add(this);
    }

    public DataStructureObject Dso
    {
      get { return this.dso; }
    }

    public DataStructureType StructureType
    {
      get { return this.structure.StructureType; }
    }

    public PCMObjectType PCMObjectType
    {
      get { return this.objectType; }
    }

    public PCMKernel Kernel
    {
      get { return this.structure.Kernel; }
    }

    public IPCMNavigatorStructureObject GetParent()
    {
      return this.parent;
    }

    public IPCMNavigatorStructureObject[] GetAllNodesOnObject()
    {
      return (IPCMNavigatorStructureObject[]) this.children.ToArray(typeof(IPCMNavigatorStructureObject));
    }
  }
}
