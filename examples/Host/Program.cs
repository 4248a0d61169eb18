// The host's part, done by a console program on the stand-in in stubs/: it builds the host's
// tree, joins each setting of a definitions document to PST's type data as the host does, prints
// the type data, sets values and prints a function's settings menu.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace PST.Examples
{
  class Program
  {
    /// <summary>
    /// Reads the arguments, builds a three-node tree with one data server, registers one parameter
    /// per Parameter element of the definitions, prints every type data, applies each --set in
    /// order and reprints the type data that reported a change, then prints the menu if one was
    /// named; returns 2 when no definitions path is given and 0 otherwise.
    /// </summary>
    static int Main(string[] args)
    {
      string definitions = null;
      string textsFile = null;
      string deviceType = "IED";
      string menuFile = null;
      bool stored = false;
      ArrayList sets = new ArrayList();
      // Options may come in any order and --set may repeat, each kept in order; any argument that
      // is no known option is taken as the definitions path, so the last such argument wins.
      for (int i = 0; i < args.Length; i++)
      {
        switch (args[i])
        {
          case "--texts":
            // An option with a value takes the next argument as it stands, even one starting with
            // --; given as the last argument it throws IndexOutOfRangeException.
            textsFile = args[++i];
            break;
          case "--device":
            deviceType = args[++i];
            break;
          case "--stored":
            stored = true;
            break;
          case "--set":
            sets.Add(args[++i]);
            break;
          case "--menu":
            menuFile = args[++i];
            break;
          default:
            definitions = args[i];
            break;
        }
      }
      if (definitions == null)
      {
        Console.Error.WriteLine("usage: Host DEFINITIONS.xml [--texts FILE] [--device TYPE] [--stored] [--set NAME=VALUE]... [--menu FILE]");
        return 2;
      }
      // Without --texts the ParameterData objects and the menu get a null ResourceManager.
      ResourceManager texts = textsFile == null ? null : ReadTexts(textsFile);

      // The host's tree: a root, a device and one function that owns every setting.
      PCMKernel kernel = new PCMKernel();
      PCMNavigatorStructure structure = new PCMNavigatorStructure(kernel, DataStructureType.Configuration);
      // Configuration is made active; the navigator holds only this one structure.
      kernel.Navigator.ActiveStructure = DataStructureType.Configuration;
      // Each node's constructor adds it to the structure and to its parent's children, so creating
      // them in this order builds Root, then the device, then FUNCTION; the device's type name
      // comes from --device, IED by default.
      PCMNavigatorStructureObject root = new PCMNavigatorStructureObject(structure, null, new DataStructureObject(DataStructureObjectType.GLOBALROOT, DataStructureType.Configuration), "Root");
      PCMNavigatorStructureObject device = new PCMNavigatorStructureObject(structure, root, new DataStructureObject(DataStructureObjectType.IED, DataStructureType.Configuration), deviceType);
      PCMNavigatorStructureObject function = new PCMNavigatorStructureObject(structure, device, new DataStructureObject(DataStructureObjectType.FUNCTION, DataStructureType.Configuration), "FUNCTION");
      PCMParameterDataServer server = new PCMParameterDataServer();

      XmlDocument document = new XmlDocument();
      document.Load(definitions);
      ArrayList settings = new ArrayList();
      ArrayList changed = new ArrayList();
      // Matches the qualified name with the literal commonSA prefix, at any depth, in document
      // order.
      foreach (XmlElement element in document.GetElementsByTagName("commonSA:Parameter"))
      {
        string fragment = element.OuterXml;
        string name = new ParameterReader(fragment).AttributeName();
        // The first Value descendant, or null when there is none, which makes the first value
        // null.
        XmlNode value = element.GetElementsByTagName("commonSA:Value")[0];
        object firstValue = value == null ? null : value.InnerText;
        // With --stored the setting is a StoredParameter, else an EditedParameter, whose value
        // changes raise editedParameterChanged instead of parameterChanged; creating either
        // registers it on the server under the FUNCTION node and its name.
        StoredParameter parameter = stored ? new StoredParameter(server, function, name, firstValue) : new EditedParameter(server, function, name, firstValue);
        // The first argument is the count of Case descendants as text, e.g. a Parameter holding
        // two Case elements passes "2".
        parameter.TypeData = new ParameterData(element.GetElementsByTagName("commonSA:Case").Count.ToString(), fragment, texts);
        parameter.TypeData.typeDataChanged += (typeData, changeCausedBy) =>
        {
          Console.WriteLine("typeDataChanged: " + typeData.NativeName + " (caused by " + changeCausedBy + ")");
          // Each type data is recorded once however often it reports, so a set prints each changed
          // setting once.
          if (!changed.Contains(typeData))
            changed.Add(typeData);
        };
        settings.Add(parameter);
      }
      // Parameter is handed over in a second pass, only after every setting is registered and has
      // its type data.
      foreach (StoredParameter parameter in settings)
        parameter.TypeData.Parameter = parameter;
      foreach (StoredParameter parameter in settings)
        Print((ParameterData) parameter.TypeData);

      foreach (string set in sets)
      {
        Console.WriteLine("set " + set);
        int equals = set.IndexOf('=');
        // E.g. "StartValue=2.0": equals is 10, the name "StartValue" and the value "2.0"; with no
        // '=' equals is -1, so name and value are both the whole text.
        string name = equals < 0 ? set : set.Substring(0, equals);
        StoredParameter parameter;
        try
        {
          // The server finds the parameter by node and name and throws ArgumentException when it
          // has none; the cast holds because both kinds created above derive from StoredParameter.
          parameter = (StoredParameter) server.GetParameter(function, name);
        }
        catch (ArgumentException)
        {
          Console.WriteLine("unknown setting " + name);
          continue;
        }
        // Emptied before each set so only type data reporting during this set are printed after
        // it.
        changed.Clear();
        // The value is passed as text, with the current user and machine names.
        parameter.SetValue(set.Substring(equals + 1), Environment.UserName, Environment.MachineName);
        foreach (ParameterData typeData in changed)
          Print(typeData);
      }

      if (menuFile != null)
      {
        // Any failure loading or building the menu is printed, and the exit code stays 0.
        try
        {
          XmlDocument menuDocument = new XmlDocument();
          menuDocument.Load(menuFile);
          PrintMenu(new MenuBuilder().GetMenu(menuDocument, texts), "");
        }
        catch (Exception e)
        {
          Console.WriteLine("menu: error: " + e.Message);
        }
      }
      return 0;
    }

    /// <summary>
    /// Lines KEY=TEXT.
    /// </summary>
    static ResourceManager ReadTexts(string file)
    {
      // A later line overwrites an earlier one with the same key; lines without '=' or starting
      // with it are skipped, and the text keeps any further '='.
      Hashtable texts = new Hashtable();
      foreach (string line in File.ReadAllLines(file))
      {
        int equals = line.IndexOf('=');
        if (equals > 0)
          texts[line.Substring(0, equals)] = line.Substring(equals + 1);
      }
      return new TextResourceManager(texts);
    }

    static void Print(ParameterData typeData)
    {
      // Each property is read through Member, so one that throws prints its error and the rest
      // still print.
      Console.WriteLine(typeData.NativeName);
      Member("Caption", () => typeData.Caption);
      Member("Description", () => typeData.Description);
      Member("DefaultValue", () => typeData.DefaultValue);
      Member("Type", () => typeData.Type);
      Member("Unit", () => typeData.Unit);
      Member("Format", () => typeData.Format);
      Member("MinimumValue", () => typeData.MinimumValue);
      Member("MaximumValue", () => typeData.MaximumValue);
      Member("Step", () => typeData.Step);
      Member("NativeReperesentation", () => typeData.NativeReperesentation);
      Member("OnlineHelpReference", () => typeData.OnlineHelpReference);
      // Rows print as category, access and enabled state, joined by semicolons; a null row prints
      // as -.
      Member("Access", () => string.Join("; ", Array.ConvertAll(typeData.Access, access => access == null ? "-" : access.Category + " " + access.Access + " " + (access.Enabled ? "enabled" : "disabled"))));
      Member("ValueChoice", () => string.Join(", ", Array.ConvertAll(typeData.ValueChoice, choice => choice.Text + "=" + choice.Value)));
      Member("OwnerSettingGroup", () => typeData.OwnerSettingGroup);
      Member("SpaAddress", () => typeData.SpaAddress);
      // Category is only on IParameterTypeData_v11, hence the cast.
      Member("Category", () => ((IParameterTypeData_v11) typeData).Category);
    }

    static void Member(string name, Func<object> read)
    {
      string text;
      try
      {
        // The invariant culture prints doubles with a '.' decimal point; a null value prints as
        // empty text.
        text = Convert.ToString(read(), CultureInfo.InvariantCulture);
      }
      catch (Exception e)
      {
        text = "error: " + e.Message;
      }
      Console.WriteLine("  " + name + ": " + text);
    }

    static void PrintMenu(IParameterMenu menu, string indent)
    {
      // The arrow and LinkedParameter are added only when it is set; Menus are walked depth first,
      // each level indented two more spaces.
      Console.WriteLine(indent + menu.Caption + " [" + menu.Name + "]" + (menu.LinkedParameter == null ? "" : " -> " + menu.LinkedParameter));
      foreach (IParameterMenu item in menu.Menus)
        PrintMenu(item, indent + "  ");
    }
  }
}
