// Stand-in for the host program's data object, which cannot be had here.
using System.Collections;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.Data
{
  /// <summary>
  /// One object of the host's data: its kind, the structures it belongs to and its named
  /// properties (such as ProtocolName).
  /// </summary>
  public class DataStructureObject
  {
    private Hashtable properties = new Hashtable();
    private ArrayList structureTypes = new ArrayList();
    private DataStructureObjectType objectType;

    public DataStructureObject(DataStructureObjectType objectType, params DataStructureType[] structureTypes)
    {
      this.objectType = objectType;
      this.structureTypes.AddRange(structureTypes);
    }

    public DataStructureObjectType DataStructureObjectType
    {
      get { return this.objectType; }
    }

    public ArrayList DataStructureTypeCollection
    {
      get { return this.structureTypes; }
    }

    public bool HasProperty(string name)
    {
      return this.properties.ContainsKey(name);
    }

    public object GetPropertyValue(string name)
    {
      return this.properties[name];
    }

    public void SetPropertyValue(string name, object value)
    {
      this.properties[name] = value;
    }
  }
}
