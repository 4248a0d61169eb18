/*
 * Checks ParameterData as built by TestHost from definition fragments: every property of a full
 * definition, with and without a resource manager, then defaults, formats and types that depend on
 * the value type and on the device type.
 */
using System;
using System.Collections;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using Xunit;

namespace PST.Tests
{
  public class TypeDataTests
  {
    /// <summary>
    /// Two Access rows, only one with a category, and that one with visible="false"; the choice
    /// values 1 and 5 differ from their positions.
    /// </summary>
    private const string FullDefinition =
      "<commonSA:Value>1.5</commonSA:Value>\n" +
      "<commonSA:Access category=\"expert\" visible=\"false\">WRITE</commonSA:Access>\n" +
      "<commonSA:Access>READ</commonSA:Access>\n" +
      "<commonSA:DescID>D_START</commonSA:DescID>\n" +
      "<commonSA:CaptionID>C_START</commonSA:CaptionID>\n" +
      "<commonSA:Values type=\"numerical\" dataCategory=\"IOData\" groupNumber=\"2\"/>\n" +
      "<commonSA:Min>0.05</commonSA:Min>\n" +
      "<commonSA:Max>40.5</commonSA:Max>\n" +
      "<commonSA:Step>0.01</commonSA:Step>\n" +
      "<commonSA:Formats use=\"secondary\"/>\n" +
      "<commonSA:Format unit=\"U_XIN\" format=\"0.00\"/>\n" +
      "<commonSA:Enum textID=\"E_ON\" value=\"1\"/>\n" +
      "<commonSA:Enum textID=\"E_OFF\" value=\"5\"/>\n" +
      "<commonSA:OnlineHelpRef>help/start</commonSA:OnlineHelpRef>";

    [Fact]
    public void TypeDataIsReadFromTheDefinitionWithTextsFromTheResourceManager()
    {
      TextResourceManager texts = new TextResourceManager(new Hashtable
      {
        { "C_START", "Start value" }, { "D_START", "Start value of the stage" }, { "U_XIN", "xIn" }, { "E_ON", "on" }, { "E_OFF", "off" }
      });
      TestHost host = new TestHost("IED");
      // The cast to IParameterTypeData_v11 gives Category, taken from the dataCategory attribute.
      IParameterTypeData_v11 typeData = (IParameterTypeData_v11) host.Add(host.Function, true, "StartValue", "1.5", FullDefinition, texts).TypeData;

      Assert.Equal("StartValue", typeData.NativeName);
      // SpaAddress equals the native name here.
      Assert.Equal("StartValue", ((ParameterData) typeData).SpaAddress);
      Assert.Equal("Start value", typeData.Caption);
      Assert.Equal("Start value of the stage", typeData.Description);
      // The default is the Value text, still a string.
      Assert.Equal("1.5", typeData.DefaultValue);
      Assert.Equal(ParameterType.NUMERICAL, typeData.Type);
      Assert.Equal("xIn", typeData.Unit);
      Assert.Equal("0.00", typeData.Format);
      Assert.Equal(0.05, typeData.MinimumValue);
      Assert.Equal(40.5, typeData.MaximumValue);
      Assert.Equal(0.01, typeData.Step);
      // Formats use="secondary" gives SECONDARY.
      Assert.Equal(PresentationFormat.SECONDARY, typeData.NativeReperesentation);
      Assert.Equal("help/start", typeData.OnlineHelpReference);
      // groupNumber="2" comes back as text.
      Assert.Equal("2", ((ParameterData) typeData).OwnerSettingGroup);
      Assert.Equal(ParameterFunction.IOData, typeData.Category);

      // Rows without a category, the empty third one too, take the free categories in order.
      ParameterAccess[] access = typeData.Access;
      Assert.Equal(3, access.Length);
      Assert.Equal(ParameterCategory.basic, access[0].Category);
      Assert.Equal(IEDAccess.READ, access[0].Access);
      Assert.True(access[0].Enabled);
      // Basic is taken by the READ row, so the empty row gets advanced, with access NONE.
      Assert.Equal(ParameterCategory.advanced, access[1].Category);
      Assert.Equal(IEDAccess.NONE, access[1].Access);
      Assert.Equal(ParameterCategory.expert, access[2].Category);
      Assert.Equal(IEDAccess.WRITE, access[2].Access);
      // Enabled is false because of visible="false" on the expert row.
      Assert.False(access[2].Enabled);

      ListElement[] choices = typeData.ValueChoice;
      Assert.Equal(2, choices.Length);
      Assert.Equal("on", choices[0].Text);
      // Values come from the value attributes, texts from the textID keys.
      Assert.Equal(1, choices[0].Value);
      Assert.Equal("off", choices[1].Text);
      Assert.Equal(5, choices[1].Value);
    }

    [Fact]
    public void WithoutResourceManagerTheTextIdsAreTheTexts()
    {
      TestHost host = new TestHost("IED");
      // Written with no whitespace between the elements.
      IParameterTypeData typeData = host.Add(host.Function, false, "StartValue", "1.5", FullDefinition.Replace("\n", "")).TypeData;

      // Without a resource manager each id is returned as written.
      Assert.Equal("C_START", typeData.Caption);
      Assert.Equal("D_START", typeData.Description);
      Assert.Equal("U_XIN", typeData.Unit);
      Assert.Equal("E_OFF", typeData.ValueChoice[1].Text);
      // Removing the newlines changes none of the parsed values.
      Assert.Equal(ParameterType.NUMERICAL, typeData.Type);
      Assert.Equal(40.5, typeData.MaximumValue);
      Assert.Equal(PresentationFormat.SECONDARY, typeData.NativeReperesentation);
    }

    [Fact]
    public void DefaultsFormatsAndTypesFollowTheTypeAndTheDevice()
    {
      TestHost host = new TestHost("IED");
      TestHost rexHost = new TestHost("REX615");
      string dateDefinition = "<commonSA:Values type=\"DATETIME\"/>\n<commonSA:Format format=\"HH.mm;ss.fff\"/>";

      // With a null value, STRING defaults to empty text while NUMERICAL defaults to null.
      Assert.Equal("", host.Add(host.Function, true, "Name", null, "<commonSA:Values type=\"STRING\"/>").TypeData.DefaultValue);
      Assert.Null(host.Add(host.Function, true, "Count", null, "<commonSA:Values type=\"NUMERICAL\"/>").TypeData.DefaultValue);
      Assert.Equal("HH.mm;ss.fff", host.Add(host.Function, true, "Time", null, dateDefinition).TypeData.Format);
      // On a REX615 device the ';' of the format becomes '.', so HH.mm;ss.fff gives HH.mm.ss.fff;
      // the IED device keeps it.
      Assert.Equal("HH.mm.ss.fff", rexHost.Add(rexHost.Function, true, "Time", null, dateDefinition).TypeData.Format);
      Assert.Equal("00.00.00.000", rexHost.Add(rexHost.Function, true, "Date", null, dateDefinition).TypeData.DefaultValue);
      Assert.Equal("1972-01-01", host.Add(host.Function, true, "Day", null, "<commonSA:Values type=\"DATETIME\"/>\n<commonSA:Format format=\"yyyy-MM-dd\"/>").TypeData.DefaultValue);

      // An IEC 61850 protocol, found from the Configuration structure while another is active,
      // makes the device a remote device.
      PCMNavigatorStructureObject remote = rexHost.Node(rexHost.Root, DataStructureObjectType.RemoteDeviceRTU, "REX640");
      remote.Dso.SetPropertyValue("ProtocolName", "IEC61850-8-1");
      remote.Kernel.Navigator.ActiveStructure = DataStructureType.Monitoring;
      PCMNavigatorStructureObject remoteFunction = rexHost.Node(remote, DataStructureObjectType.FUNCTION, "PHLPTOC");
      // This function sits under the RemoteDeviceRTU node typed REX640, not the REX615 device, and
      // still gets the dotted format.
      Assert.Equal("HH.mm.ss.fff", rexHost.Add(remoteFunction, true, "Time", null, dateDefinition).TypeData.Format);

      IParameterTypeData unknown = host.Add(host.Function, true, "Odd", null, "<commonSA:Values type=\"COLOUR\"/>").TypeData;
      // An unknown type such as COLOUR is accepted at construction and throws only when Type is
      // read; Assert.Throws requires exactly Exception, not a subclass, and the message names the
      // value.
      Exception error = Assert.Throws<Exception>(() => unknown.Type);
      Assert.Contains("COLOUR", error.Message);
    }
  }
}
