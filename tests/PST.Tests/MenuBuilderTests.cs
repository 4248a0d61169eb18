/*
 * Tests MenuBuilder.GetMenu on Functions documents made of FUNCTION and FUNCTIONGROUP objects,
 * with a fixed text table: which entry becomes the root, where names and captions come from, which
 * entries keep their links, and what a function without a menu gives.
 */
using System.Collections;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using PST;
using Xunit;

namespace PST.Tests
{
  public class MenuBuilderTests
  {
    /// <summary>
    /// Holds no T_SETTINGS or T_START, so those entries show their ids as captions in the asserts
    /// below.
    /// </summary>
    private static TextResourceManager texts = new TextResourceManager(new Hashtable
    {
      { "N_PHLPTOC", "Overcurrent" },
      { "T_GROUP", "Protection functions" },
      { "T_MODE", "Operation mode" },
      { "T_ROOT", "Overcurrent menu" }
    });

    private static IParameterMenu GetMenu(string objects)
    {
      XmlDocument document = new XmlDocument();
      // The root element binds the commonSA prefix to a namespace so the prefixed fragments load.
      document.LoadXml("<commonSA:Functions xmlns:commonSA=\"urn:test\">" + objects + "</commonSA:Functions>");
      return new MenuBuilder().GetMenu(document, texts);
    }

    [Fact]
    public void FunctionGroupNodeWrapsTheMenuOfTheFunction()
    {
      IParameterMenu menu = GetMenu(
        "<commonSA:Object type=\"FUNCTION\">" +
        "<commonSA:Name>PHLPTOC</commonSA:Name>" +
        "<commonSA:Node id=\"N_PHLPTOC\" name=\"PHLPTOC1\"/>" +
        "<commonSA:Menu id=\"PHLPTOC\" name=\"PHLPTOC\">" +
        "<commonSA:MenuItem name=\"Settings\" id=\"T_SETTINGS\" menuType=\"menu_header\" link=\"Ignored\">" +
        "<commonSA:MenuItem name=\"Mode\" id=\"T_MODE\" link=\"Operation\"/>" +
        "<!-- a comment is no entry -->" +
        "<commonSA:MenuItem name=\"Start\" id=\"T_START\" link=\"StartValue\"/>" +
        "</commonSA:MenuItem>" +
        "<commonSA:MenuItem name=\"Info\" id=\"T_INFO\" menuType=\"menu_item_nolink\" link=\"Ignored\"/>" +
        "</commonSA:Menu>" +
        "</commonSA:Object>" +
        "<commonSA:Object type=\"FUNCTIONGROUP\">" +
        "<commonSA:Name>phlptoc</commonSA:Name>" +
        "<commonSA:Node id=\"T_GROUP\" name=\"Protection\"/>" +
        "</commonSA:Object>");

      // The group's Name is phlptoc in lower case, yet the group becomes the root around PHLPTOC,
      // named from its Node's name attribute and captioned with the text of the Node's id.
      Assert.Equal("Protection", menu.Name);
      Assert.Equal("Protection functions", menu.Caption);
      IParameterMenu function = Assert.Single(menu.Menus);
      Assert.Equal("PHLPTOC", function.Name);
      Assert.Equal("Overcurrent", function.Caption);
      // The XML comment between the items is not counted, so two entries remain.
      Assert.Equal(2, function.Menus.Length);

      IParameterMenu settings = function.Menus[0];
      Assert.Equal("Settings", settings.Name);
      Assert.Equal("T_SETTINGS", settings.Caption);
      // The menu_header and menu_item_nolink entries lose their link attribute, here Ignored.
      Assert.Null(settings.LinkedParameter);
      Assert.Same(function, settings.Parent);
      Assert.Equal(2, settings.Menus.Length);
      Assert.Equal("Operation mode", settings.Menus[0].Caption);
      Assert.Equal("Operation", settings.Menus[0].LinkedParameter);
      Assert.Equal("T_START", settings.Menus[1].Caption);
      Assert.Equal("StartValue", settings.Menus[1].LinkedParameter);

      Assert.Equal("Info", function.Menus[1].Name);
      Assert.Null(function.Menus[1].LinkedParameter);
    }

    [Fact]
    public void MenuEntryNamedAsTheFunctionIsTheRootWithoutTheGroupLevel()
    {
      IParameterMenu menu = GetMenu(
        "<commonSA:Object type=\"FUNCTION\">" +
        "<commonSA:Name>PHLPTOC</commonSA:Name>" +
        "<commonSA:Node id=\"N_PHLPTOC\" name=\"PHLPTOC1\"/>" +
        "<commonSA:Menu id=\"PHLPTOC\" name=\"PHLPTOC\">" +
        "<commonSA:MenuItem name=\"PHLPTOC\" id=\"T_ROOT\">" +
        "<commonSA:MenuItem name=\"Mode\" id=\"T_MODE\" link=\"Operation\"/>" +
        "</commonSA:MenuItem>" +
        "</commonSA:Menu>" +
        "</commonSA:Object>" +
        "<commonSA:Object type=\"FUNCTIONGROUP\">" +
        "<commonSA:Name>PHLPTOC</commonSA:Name>" +
        "<commonSA:Node id=\"T_GROUP\" name=\"Protection\"/>" +
        "</commonSA:Object>");

      // The item named PHLPTOC becomes the root in place of the group: its Name is the text of its
      // id T_ROOT, its Caption the text of the function Node's id.
      Assert.Equal("Overcurrent menu", menu.Name);
      Assert.Equal("Overcurrent", menu.Caption);
      IParameterMenu mode = Assert.Single(menu.Menus);
      Assert.Equal("Mode", mode.Name);
      Assert.Equal("Operation", mode.LinkedParameter);
    }

    [Fact]
    public void FunctionWithoutMenuGivesAnEmptyUnknownMenu()
    {
      IParameterMenu menu = GetMenu(
        "<commonSA:Object type=\"FUNCTION\">" +
        "<commonSA:Name>PHLPTOC</commonSA:Name>" +
        "<commonSA:Node id=\"N_PHLPTOC\" name=\"PHLPTOC1\"/>" +
        "</commonSA:Object>");

      // With no Menu the root is named unknown, is still captioned from the function's Node, and
      // has no children.
      Assert.Equal("unknown", menu.Name);
      Assert.Equal("Overcurrent", menu.Caption);
      Assert.Empty(menu.Menus);
    }
  }
}
