/*
 * Checks that a parameter's type data comes from the first case whose conditions hold against
 * other parameters on a TestHost. Each test adds parameters through host.Add, giving a value and
 * case markup, then reads MaximumValue and Type from the returned TypeData. A condition compares a
 * parameter with a literal or with another parameter's attribute, or joins child conditions in
 * AND, OR and NOT nodes. SetValue on a dependency rebuilds the type data and raises
 * typeDataChanged along the chain of dependents.
 */
using System.Collections.Generic;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using Xunit;

namespace PST.Tests
{
  public class VariantTests
  {
    // Both conditions hold for Mode 1: the first case is read. Mode 2 holds only the second.
    private const string Limit =
      "<commonSA:Case>\n" +
      "<commonSA:Condition parameter=\"Mode\" operator=\"==\" value=\"1\"/>\n" +
      "<commonSA:Values type=\"NUMERICAL\"/>\n" +
      "<commonSA:Max>100</commonSA:Max>\n" +
      "</commonSA:Case>\n" +
      "<commonSA:Case>\n" +
      "<commonSA:Condition parameter=\"Mode\" operator=\"&gt;=\" value=\"1\"/>\n" +
      "<commonSA:Values type=\"NUMERICAL\"/>\n" +
      "<commonSA:Max>200</commonSA:Max>\n" +
      "</commonSA:Case>";

    // The first case holds while Start is at most Limit's maximum. A reference condition needs no
    // value.
    private const string Threshold =
      "<commonSA:Case>\n" +
      "<commonSA:Condition parameter=\"Start\" operator=\"&lt;=\" ref_parameter=\"Limit\" ref_attr=\"max\"/>\n" +
      "<commonSA:Max>1</commonSA:Max>\n" +
      "</commonSA:Case>\n" +
      "<commonSA:Case>\n" +
      "<commonSA:Condition parameter=\"Start\" operator=\"&gt;\" value=\"\" ref_parameter=\"Limit\" ref_attr=\"max\"/>\n" +
      "<commonSA:Max>2</commonSA:Max>\n" +
      "</commonSA:Case>";

    // Mode is in a function beside Limit's, or in one below a component of the device.
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, false)]
    [InlineData(false, true)]
    public void FirstHoldingCaseIsReadWithTheDependencyFoundThroughTheDevice(bool edited, bool inComponent)
    {
      TestHost host = new TestHost("IED");
      // Mode's owner is the function beside host.Function unless inComponent is set. In that case
      // it is a PHIPTOC function under an LD0 component built below host.Function's parent.
      PCMNavigatorStructureObject modeOwner = host.OtherFunction;
      if (inComponent)
        modeOwner = host.Node(host.Node((PCMNavigatorStructureObject) host.Function.GetParent(), DataStructureObjectType.IEDCOMPONENT, "LD0"), DataStructureObjectType.FUNCTION, "PHIPTOC");
      // Mode's value 1 meets the conditions of both of Limit's cases, so only the order of the
      // cases decides the result.
      host.Add(modeOwner, edited, "Mode", "1", "<commonSA:Values type=\"SINGLECHOICE\"/>");
      IParameterTypeData limit = host.Add(host.Function, edited, "Limit", "10", Limit).TypeData;

      // 100 is the first case's Max, not Limit's own value 10; NUMERICAL comes from that case's
      // Values element.
      Assert.Equal(100, limit.MaximumValue);
      Assert.Equal(ParameterType.NUMERICAL, limit.Type);
    }

    [Fact]
    public void NodeConditionsCombineTheirChildrenWithAndOrNot()
    {
      TestHost host = new TestHost("IED");
      host.Add(host.Function, true, "Mode", "3", "<commonSA:Values type=\"SINGLECHOICE\"/>");
      StoredParameter curve = host.Add(host.Function, true, "Curve", "9", "<commonSA:Values type=\"SINGLECHOICE\"/>");
      // childCount gives how many child conditions a node joins. Here the AND joins the OR node
      // and the Mode condition, and the OR joins the Curve comparison and the NOT node.
      IParameterTypeData reset = host.Add(host.Function, true, "Reset", "0",
        "<commonSA:Case>\n" +
        "<commonSA:Condition type=\"node\" operator=\"AND\" childCount=\"2\">\n" +
        "<commonSA:Condition type=\"node\" operator=\"OR\" childCount=\"2\">\n" +
        "<commonSA:Condition parameter=\"Curve\" operator=\"&lt;\" value=\"3\"/>\n" +
        "<commonSA:Condition type=\"node\" operator=\"NOT\" childCount=\"1\">\n" +
        "<commonSA:Condition parameter=\"Curve\" operator=\"!=\" value=\"9\"/>\n" +
        "</commonSA:Condition>\n" +
        "</commonSA:Condition>" +
        "<commonSA:Condition parameter=\"Mode\" operator=\"BWAND\" value=\"2\"/>\n" +
        "</commonSA:Condition>\n" +
        "<commonSA:Max>1</commonSA:Max>\n" +
        "</commonSA:Case>\n" +
        "<commonSA:Case>\n" +
        "<commonSA:Condition parameter=\"Mode\" operator=\"!=\" value=\"-1\"/>\n" +
        "<commonSA:Max>2</commonSA:Max>\n" +
        "</commonSA:Case>").TypeData;

      // (9 < 3 or not 9 != 9), and 3 BWAND 2 right after the nested node.
      Assert.Equal(1, reset.MaximumValue);
      // (5 < 3 or not 5 != 9) fails.
      curve.SetValue("5", "user", "machine");
      // Mode 3 is not -1, so the second case matches and gives 2.
      Assert.Equal(2, reset.MaximumValue);
      // (1 < 3) holds again.
      curve.SetValue("1", "user", "machine");
      Assert.Equal(1, reset.MaximumValue);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ChangesOfDependenciesRebuildTheTypeDataAlongTheChain(bool edited)
    {
      TestHost host = new TestHost("IED");
      StoredParameter mode = host.Add(host.OtherFunction, edited, "Mode", "1", "<commonSA:Values type=\"SINGLECHOICE\"/>");
      // Start 150 exceeds Limit's maximum of 100 under Mode 1. Threshold's first case therefore
      // fails and its second, 150 > 100, gives 2.
      host.Add(host.Function, edited, "Start", "150", "<commonSA:Values type=\"NUMERICAL\"/>");
      IParameterTypeData limit = host.Add(host.Function, edited, "Limit", "10", Limit).TypeData;
      IParameterTypeData threshold = host.Add(host.Function, edited, "Threshold", "0", Threshold).TypeData;
      // Each typeDataChanged event is recorded as the changed type data's name and the name of
      // what caused the change.
      List<string> changes = new List<string>();
      limit.typeDataChanged += (typeData, causedBy) => changes.Add(typeData.NativeName + " by " + causedBy);
      threshold.typeDataChanged += (typeData, causedBy) => changes.Add(typeData.NativeName + " by " + causedBy);
      Assert.Equal(2, threshold.MaximumValue);

      // Mode 2 fails Limit's first case and meets its second, which raises Limit's maximum to 200.
      // Start 150 is then at most 200, so Threshold's first case gives 1.
      mode.SetValue("2", "user", "machine");

      // Threshold subscribed to Limit before the test did, so it tells of its change first.
      Assert.Equal(new[] { "Threshold by Limit", "Limit by Mode" }, changes);
      Assert.Equal(200, limit.MaximumValue);
      Assert.Equal(1, threshold.MaximumValue);
    }
  }
}
