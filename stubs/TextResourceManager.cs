// Stand-in for the ResourceManager that the host hands to PST: texts by key from a table.
using System.Collections;
using System.Resources;

namespace DRAVEVIO.PCM.PCMInterfaces
{
  public class TextResourceManager : ResourceManager
  {
    private Hashtable texts;

    public TextResourceManager(Hashtable texts)
    {
      this.texts = texts;
    }

    /// <summary>
    /// Null for a key that the table doesn't hold. A null key throws, as the framework's does.
    /// </summary>
    public override string GetString(string name)
    {
      return (string) this.texts[name];
    }
  }
}
