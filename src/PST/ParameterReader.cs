/*
 * Reads one parameter definition from a fragment of commonSA XML and keeps its caption,
 * description, default value, access rows, value range, format and enumeration entries for later
 * lookup through the accessor methods. The full constructor does all the work in readAttributes.
 * That method either takes every recognised element or, when a case count is given, asks a
 * ConditionResolver per case which case applies and keeps only that case's fields. The short
 * constructor extracts just the attribute name. Format later walks the navigator tree from the
 * stored navigator object to adjust one time format for certain device types.
 */
namespace PST
{
    using DRAVEVIO.PCM.Data;
    using DRAVEVIO.PCM.Data.EnumTypes;
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Resources;
    using System.Xml;
    using DataStructureType = DRAVEVIO.PCM.Data.EnumTypes.DataStructureType;

    /// <summary>
    /// Each instance is filled once by its constructor and only read afterwards. The ArrayList,
    /// Hashtable and array accessors hand out the live fields, so a caller that changes them
    /// changes this reader's state.
    /// </summary>
    public class ParameterReader
    {
        /// <summary>
        /// Set from the AttributeName element's content, or by readNativeName from the Parameter
        /// element's name attribute when that element is absent.
        /// </summary>
        private string attributeName = null;
        private string description = null;
        private string caption = null;
        private string helpKey = null;
        private string defaultValue = null;
        /// <summary>
        /// Rows are indexed by accessCount in document order. Column 0 holds the Access element's
        /// content, column 1 its category attribute and column 2 its visible attribute, so only
        /// three Access elements fit.
        /// </summary>
        private string[,] access = new string[3, 3];
        private ArrayList category = new ArrayList();
        /// <summary>
        /// Keeps Setting unless a Values element carries one of the three dataCategory strings
        /// handled in readAttributes.
        /// </summary>
        private ParameterFunction datacategory = ParameterFunction.Setting;
        private ArrayList visible = new ArrayList();
        private string type = null;
        private string ownerGroup = null;
        private string unitConversion = null;
        /// <summary>
        /// Filled together with descriptions, one entry per Enum element, so index i of both lists
        /// describes the same enumeration entry.
        /// </summary>
        private ArrayList values = new ArrayList();
        private ArrayList descriptions = new ArrayList();
        /// <summary>
        /// These stay 0 when no Min, Max/Length or Step element is read or when its text fails to
        /// parse.
        /// </summary>
        private double minValue;
        private double maxValue;
        private double step;
        /// <summary>
        /// Exists only during the full constructor, which fixes '.' as the decimal separator for
        /// parsing Min, Max and Step and then clears it.
        /// </summary>
        private NumberFormatInfo provider;
        private string unit = null;
        private string format = null;
        private string transducer = null;
        private string use = null;
        /// <summary>
        /// Passed unchanged to every ConditionResolver created in the conditional read.
        /// </summary>
        private IParameterDataServer parameterDataServer = null;
        private bool accountEditedParameters = true;
        /// <summary>
        /// Replaced by the result of each evaluated condition, so after reading it holds the set
        /// from the last resolver run, or stays empty when no condition was evaluated.
        /// </summary>
        private Hashtable dependentParameters = new Hashtable();
        /// <summary>
        /// Next free row of access. It is reset at the start of readAttributes and grows by one per
        /// Access element that is taken.
        /// </summary>
        private int accessCount = 0;
        /// <summary>
        /// Kept only for Format, which starts its walk up the tree from here. It stays null with
        /// the short constructor.
        /// </summary>
        private IPCMNavigatorStructureObject funcNso = null;

        /// <summary>
        /// Light construction that extracts only the attribute name. Every other field keeps its
        /// default, and Format returns null because funcNso is null.
        /// </summary>
        public ParameterReader(string xmlFrag)
        {
            this.readNativeName(xmlFrag);
        }

        /// <summary>
        /// The assignments before readAttributes are needed because that call parses numbers with
        /// provider and hands parameterDataServer and accountEditedParameters to the resolvers.
        /// Exceptions from condition parsing propagate out of this constructor.
        /// </summary>
        public ParameterReader(string cases, string xmlFrag, IPCMNavigatorStructureObject nso, IParameterDataServer parameterDataServer, bool accountEditedParameters, ResourceManager resourceManager)
        {
            this.funcNso = nso;
            // A '.'-decimal format, so for example "12.5" parses as 12.5 whatever the current
            // culture is.
            this.provider = new NumberFormatInfo();
            this.provider.NumberDecimalSeparator = ".";
            this.provider.NumberGroupSeparator = ",";
            this.parameterDataServer = parameterDataServer;
            this.accountEditedParameters = accountEditedParameters;
            this.readAttributes(cases, xmlFrag, resourceManager, nso);
            // Cleared after reading because nothing else uses the parsing format.
            this.provider = null;
        }

        /// <summary>
        /// Walks the fragment once, node by node, and stops at the first end tag of
        /// commonSA:Parameter or at the end of input. caseCount selects the mode: null, zero or
        /// unparsable means unconditional, and any other number means conditional per case.
        /// </summary>
        private void readAttributes(string caseCount, string xmlFrag, ResourceManager resourceManager, IPCMNavigatorStructureObject nso)
        {
            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
            // Parsing with XmlNodeType.Element accepts element content without a document root.
            // The empty parser context supplies no namespace bindings.
            XmlTextReader xReader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);
            if (xReader != null)
            {
                bool caseMatched;
                int conditionsToSkip;
                ConditionResolver resolver;
                int caseTotal = 0;
                // Reset here because the access rows are filled from row 0 on every read.
                this.accessCount = 0;
                if (caseCount != null)
                {
                    try
                    {
                        // A failed parse leaves caseTotal at 0, so a malformed case count falls
                        // back to the unconditional read below.
                        caseTotal = int.Parse(caseCount);
                    }
                    catch
                    {
                    }
                }
                // Unconditional mode takes every recognised element in the fragment. Scalar fields
                // keep the last occurrence, while Enum entries and Access rows accumulate in
                // document order.
                if (caseTotal == 0)
                {
                    while (xReader.Read())
                    {
                        // End tags of inner elements are skipped. This matters because getXMLValue
                        // leaves the reader on such an end tag.
                        if (xReader.NodeType == XmlNodeType.EndElement)
                        {
                            if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Parameter"))
                            {
                                break;
                            }
                            continue;
                        }
                        // getXMLValue leaves the reader on the end tag of the element it reads.
                        // This is why each case below reads its attributes before it reads the
                        // element's value.
                        string key = this.getXMLNodeName(xReader);
                        if (key == null)
                        {
                            continue;
                        }
                        switch (key)
                        {
                            // Stores the raw inner markup of the element, which may include child
                            // elements or entity text as written.
                            case "commonSA:Value":
                                try
                                {
                                    this.defaultValue = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                break;

                            // Category and visible are read first, while the reader is still on
                            // the start tag.
                            case "commonSA:Access":
                                if (this.getXMLAttribute(xReader, "category") != null)
                                {
                                    try
                                    {
                                        // A fourth Access element indexes past the three rows. The
                                        // out-of-range exception is caught, so nothing is stored
                                        // for it, yet accessCount still increments.
                                        this.access[this.accessCount, 1] = this.getXMLAttribute(xReader, "category");
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (this.getXMLAttribute(xReader, "visible") != null)
                                {
                                    try
                                    {
                                        this.access[this.accessCount, 2] = this.getXMLAttribute(xReader, "visible");
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Read last because getXMLValue moves the reader to the end tag,
                                // where the attributes are no longer available.
                                try
                                {
                                    this.access[this.accessCount, 0] = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                this.accessCount++;
                                break;

                            // With a resource manager the content is used as a resource key. A key
                            // with no resource yields null, so description becomes null and the
                            // raw key is not kept, unlike the unit lookup below.
                            case "commonSA:DescID":
                                try
                                {
                                    if (resourceManager == null)
                                    {
                                        this.description = this.getXMLValue(xReader);
                                    }
                                    else
                                    {
                                        this.description = resourceManager.GetString(this.getXMLValue(xReader));
                                    }
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:CaptionID":
                                try
                                {
                                    if (resourceManager == null)
                                    {
                                        this.caption = this.getXMLValue(xReader);
                                    }
                                    else
                                    {
                                        this.caption = resourceManager.GetString(this.getXMLValue(xReader));
                                    }
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:AttributeName":
                                try
                                {
                                    this.attributeName = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                break;

                            // The type, dataCategory and groupNumber attributes each get their own
                            // try, so a failure in one does not stop the others. A missing type or
                            // groupNumber attribute sets its field to null.
                            case "commonSA:Values":
                                try
                                {
                                    this.type = this.getXMLAttribute(xReader, "type");
                                }
                                catch
                                {
                                }
                                try
                                {
                                    string dataCategory = this.getXMLAttribute(xReader, "dataCategory");
                                    if (dataCategory != null)
                                    {
                                        // An unrecognised dataCategory string leaves the previous
                                        // category in place, which is Setting by default.
                                        switch (dataCategory)
                                        {
                                            case "setting":
                                                this.datacategory = ParameterFunction.Setting;
                                                break;

                                            case "IOData":
                                                this.datacategory = ParameterFunction.IOData;
                                                break;

                                            case "recorded":
                                                this.datacategory = ParameterFunction.Recorded;
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                try
                                {
                                    this.ownerGroup = this.getXMLAttribute(xReader, "groupNumber");
                                }
                                catch
                                {
                                }
                                break;

                            // Conversion uses the '.'-decimal provider. Text such as "1,5" does
                            // not parse as 1.5 here, and a failed parse leaves minValue unchanged.
                            case "commonSA:Min":
                                try
                                {
                                    this.minValue = Convert.ToDouble(this.getXMLValue(xReader), this.provider);
                                }
                                catch
                                {
                                }
                                break;

                            // Length and Max share one field, so whichever of the two appears last
                            // sets maxValue.
                            case "commonSA:Max":
                            case "commonSA:Length":
                                try
                                {
                                    this.maxValue = Convert.ToDouble(this.getXMLValue(xReader), this.provider);
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:Step":
                                try
                                {
                                    this.step = Convert.ToDouble(this.getXMLValue(xReader), this.provider);
                                }
                                catch
                                {
                                }
                                break;

                            // Only the use attribute is taken from Formats. Its child Format
                            // elements are handled by the next case as the loop reaches them.
                            case "commonSA:Formats":
                                try
                                {
                                    this.use = this.getXMLAttribute(xReader, "use");
                                }
                                catch
                                {
                                }
                                break;

                            // Without a resource manager unit is the raw attribute, possibly null.
                            // With one, a missing unit attribute leaves unit unchanged, and a
                            // present one is used as a resource key.
                            case "commonSA:Format":
                                try
                                {
                                    if (resourceManager == null)
                                    {
                                        this.unit = this.getXMLAttribute(xReader, "unit");
                                    }
                                    else if (this.getXMLAttribute(xReader, "unit") != null)
                                    {
                                        // When the key has no resource, the raw attribute text
                                        // becomes the unit. So a unit such as "kV" survives even
                                        // when it is not a resource name.
                                        if (resourceManager.GetString(this.getXMLAttribute(xReader, "unit")) != null)
                                        {
                                            this.unit = resourceManager.GetString(this.getXMLAttribute(xReader, "unit"));
                                        }
                                        else
                                        {
                                            this.unit = this.getXMLAttribute(xReader, "unit");
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                try
                                {
                                    this.format = this.getXMLAttribute(xReader, "format");
                                }
                                catch
                                {
                                }
                                try
                                {
                                    this.transducer = this.getXMLAttribute(xReader, "transducer");
                                }
                                catch
                                {
                                }
                                try
                                {
                                    this.unitConversion = this.getXMLAttribute(xReader, "unitConversion");
                                }
                                catch
                                {
                                }
                                break;

                            // The description is added before the value. If the lookup throws, for
                            // example because GetString gets a null key when textID is missing,
                            // neither list grows and the two lists stay paired.
                            case "commonSA:Enum":
                                try
                                {
                                    if (resourceManager == null)
                                    {
                                        this.descriptions.Add(this.getXMLAttribute(xReader, "textID"));
                                    }
                                    else
                                    {
                                        this.descriptions.Add(resourceManager.GetString(this.getXMLAttribute(xReader, "textID")));
                                    }
                                    this.values.Add(this.getXMLAttribute(xReader, "value"));
                                }
                                catch
                                {
                                }
                                break;

                            // Stores the help reference content as given, with no resource lookup.
                            case "commonSA:OnlineHelpRef":
                                try
                                {
                                    this.helpKey = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // caseMatched tells whether the case whose condition was evaluated most
                    // recently matched. While it is false, only AttributeName and Value are taken.
                    // conditionsToSkip counts condition elements that the resolver has already
                    // consumed and that must be skipped here.
                    caseMatched = false;
                    conditionsToSkip = 0;
                    // Conditional mode. Example with two cases: the first Condition evaluates
                    // false, so only AttributeName and Value are taken inside that case. The
                    // second evaluates true, so its fields are stored. A third Condition then
                    // closes the reader and ends the loop.
                    while (xReader.Read())
                    {
                        if (xReader.NodeType == XmlNodeType.EndElement)
                        {
                            if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Parameter"))
                            {
                                break;
                            }
                            continue;
                        }
                        string key = this.getXMLNodeName(xReader);
                        if (key == null)
                        {
                            continue;
                        }
                        switch (key)
                        {
                            // AttributeName and Value are read in every case, matched or not. The
                            // last one seen before the loop ends is kept.
                            case "commonSA:AttributeName":
                                try
                                {
                                    this.attributeName = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:Value":
                                try
                                {
                                    this.defaultValue = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                break;

                            // Each new Case clears the skip count, so conditions the resolver
                            // consumed in one case never affect the next.
                            case "commonSA:Case":
                                conditionsToSkip = 0;
                                break;

                            case "commonSA:Condition":
                                // Skip the conditions that the previous resolver already read,
                                // counting conditionsToSkip down. With no navigator object, no
                                // condition is ever evaluated, so caseMatched stays false and only
                                // unconditional fields are read.
                                if ((nso == null) || (conditionsToSkip >= 1))
                                {
                                    conditionsToSkip--;
                                    break;
                                }
                                // A later case's condition after a match means the matched case is
                                // complete. Closing the reader makes the next Read return false,
                                // so the first matching case is the one kept.
                                if (caseMatched)
                                {
                                    xReader.Close();
                                    break;
                                }
                                resolver = null;
                                try
                                {
                                    // A condition whose type is not "node" is built from
                                    // attributes naming a parameter, operator, value and optional
                                    // reference. A "node" condition uses childCount and index
                                    // attributes and takes its value from the element content.
                                    if (this.getXMLAttribute(xReader, "type") != "node")
                                    {
                                        resolver = new ConditionResolver(nso, this.getXMLAttribute(xReader, "parameter"), this.getXMLAttribute(xReader, "operator"), this.getXMLAttribute(xReader, "value"), this.getXMLAttribute(xReader, "ref_parameter"), this.getXMLAttribute(xReader, "ref_attr"), this.parameterDataServer, this.accountEditedParameters);
                                    }
                                    else
                                    {
                                        // int.Parse throws on a missing or non-numeric childCount.
                                        // The catch below turns that into an exception out of the
                                        // constructor.
                                        resolver = new ConditionResolver(nso, int.Parse(this.getXMLAttribute(xReader, "childCount")), this.getXMLAttribute(xReader, "index"), this.getXMLAttribute(xReader, "operator"), this.getXMLValue(xReader), this.parameterDataServer, this.accountEditedParameters);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // The reader is closed before the exception leaves, so a
                                    // failed condition does not leave it open.
                                    xReader.Close();
                                    throw exception;
                                }
                                // Overwritten by every evaluated condition, so the latest
                                // evaluated condition alone decides whether the following elements
                                // are taken.
                                caseMatched = resolver.IsConditionTrue();
                                this.dependentParameters = resolver.DependentParameters();
                                // The next that many Condition elements in this case are skipped
                                // by the branch above instead of being evaluated again.
                                conditionsToSkip = resolver.ConditionsRead();
                                break;

                            // The remaining cases repeat the unconditional handling above, but
                            // only once caseMatched is true. Elements of cases that did not match
                            // are passed over.
                            case "commonSA:Access":
                                if (!caseMatched)
                                {
                                    break;
                                }
                                if (this.getXMLAttribute(xReader, "category") != null)
                                {
                                    try
                                    {
                                        this.access[this.accessCount, 1] = this.getXMLAttribute(xReader, "category");
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (this.getXMLAttribute(xReader, "visible") != null)
                                {
                                    try
                                    {
                                        this.access[this.accessCount, 2] = this.getXMLAttribute(xReader, "visible");
                                    }
                                    catch
                                    {
                                    }
                                }
                                try
                                {
                                    this.access[this.accessCount, 0] = this.getXMLValue(xReader);
                                }
                                catch
                                {
                                }
                                this.accessCount++;
                                break;

                            case "commonSA:DescID":
                                if (!caseMatched)
                                {
                                    break;
                                }
                                try
                                {
                                    if (resourceManager == null)
                                    {
                                        this.description = this.getXMLValue(xReader);
                                    }
                                    else
                                    {
                                        this.description = resourceManager.GetString(this.getXMLValue(xReader));
                                    }
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:CaptionID":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        if (resourceManager == null)
                                        {
                                            this.caption = this.getXMLValue(xReader);
                                        }
                                        else
                                        {
                                            this.caption = resourceManager.GetString(this.getXMLValue(xReader));
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            case "commonSA:Values":
                                if (!caseMatched)
                                {
                                    break;
                                }
                                try
                                {
                                    this.type = this.getXMLAttribute(xReader, "type");
                                }
                                catch
                                {
                                }
                                try
                                {
                                    string dataCategory = this.getXMLAttribute(xReader, "dataCategory");
                                    if (dataCategory != null)
                                    {
                                        switch (dataCategory)
                                        {
                                            case "setting":
                                                this.datacategory = ParameterFunction.Setting;
                                                break;

                                            case "IOData":
                                                this.datacategory = ParameterFunction.IOData;
                                                break;

                                            case "recorded":
                                                this.datacategory = ParameterFunction.Recorded;
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                try
                                {
                                    this.ownerGroup = this.getXMLAttribute(xReader, "groupNumber");
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:Min":
                                if (!caseMatched)
                                {
                                    break;
                                }
                                try
                                {
                                    this.minValue = Convert.ToDouble(this.getXMLValue(xReader), this.provider);
                                }
                                catch
                                {
                                }
                                break;

                            case "commonSA:Max":
                            case "commonSA:Length":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        this.maxValue = Convert.ToDouble(this.getXMLValue(xReader), this.provider);
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            case "commonSA:Step":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        this.step = Convert.ToDouble(this.getXMLValue(xReader), this.provider);
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            case "commonSA:Formats":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        this.use = this.getXMLAttribute(xReader, "use");
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            case "commonSA:Format":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        if (resourceManager == null)
                                        {
                                            this.unit = this.getXMLAttribute(xReader, "unit");
                                        }
                                        else if (this.getXMLAttribute(xReader, "unit") != null)
                                        {
                                            if (resourceManager.GetString(this.getXMLAttribute(xReader, "unit")) != null)
                                            {
                                                this.unit = resourceManager.GetString(this.getXMLAttribute(xReader, "unit"));
                                            }
                                            else
                                            {
                                                this.unit = this.getXMLAttribute(xReader, "unit");
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        this.format = this.getXMLAttribute(xReader, "format");
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        this.transducer = this.getXMLAttribute(xReader, "transducer");
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        this.unitConversion = this.getXMLAttribute(xReader, "unitConversion");
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            case "commonSA:Enum":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        if (resourceManager == null)
                                        {
                                            this.descriptions.Add(this.getXMLAttribute(xReader, "textID"));
                                        }
                                        else
                                        {
                                            this.descriptions.Add(resourceManager.GetString(this.getXMLAttribute(xReader, "textID")));
                                        }
                                        this.values.Add(this.getXMLAttribute(xReader, "value"));
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            case "commonSA:OnlineHelpRef":
                                if (caseMatched)
                                {
                                    try
                                    {
                                        this.helpKey = this.getXMLValue(xReader);
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;
                        }
                    }
                }
                // Also reached after an early Close from the condition branch. Closing an already
                // closed reader is harmless.
                xReader.Close();
            }
        }

        /// <summary>
        /// Two passes over the fragment. The first takes the content of the first AttributeName
        /// element. Only if that yields null does a second pass take the name attribute of the
        /// first Parameter element.
        /// </summary>
        private void readNativeName(string xmlFrag)
        {
            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
            XmlTextReader reader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);
            while (reader.Read())
            {
                // End tags also match this test, but the loop breaks after the first start tag
                // whose content was read.
                if (!(reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("AttributeName")))
                {
                    continue;
                }
                try
                {
                    this.attributeName = this.getXMLValue(reader);
                }
                catch
                {
                    continue;
                }
                break;
            }
            reader.Close();
            // An empty AttributeName element gives an empty string rather than null, so in that
            // case the name attribute is not consulted.
            if (this.attributeName == null)
            {
                reader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);
                while (reader.Read())
                {
                    if (!(reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameter")))
                    {
                        continue;
                    }
                    try
                    {
                        // The first Parameter element decides the name. If it has no name
                        // attribute the result is null and the loop still ends here.
                        this.attributeName = this.getXMLAttribute(reader, "name");
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Returns the stored format unchanged, except for one substitution for devices whose type
        /// name starts with "REX". When funcNso is null, or no device ancestor is found, the stored
        /// format is returned as read.
        /// </summary>
        public string Format()
        {
            IPCMNavigatorStructureObject iedNso = this.GetParentIEDNso(this.funcNso);
            // For those devices "HH.mm;ss.fff" becomes "HH.mm.ss.fff", replacing the semicolon
            // between minutes and seconds with a dot.
            if ((iedNso != null) && iedNso.PCMObjectType.Name.StartsWith("REX") && (this.format == "HH.mm;ss.fff"))
            {
                return "HH.mm.ss.fff";
            }
            return this.format;
        }

        /// <summary>
        /// Returns null when the current node has no attributes instead of asking the reader, so
        /// callers treat a missing attribute the same way in both situations.
        /// </summary>
        private string getXMLAttribute(XmlReader xReader, string attributeName)
        {
            if (xReader.HasAttributes)
            {
                return xReader.GetAttribute(attributeName);
            }
            return null;
        }

        /// <summary>
        /// Builds the key matched by the switch statements, such as "commonSA:Value" for a prefixed
        /// element.
        /// </summary>
        private string getXMLNodeName(XmlReader xReader)
        {
            if (xReader.Prefix != null)
            {
                return (xReader.Prefix + ":" + xReader.LocalName);
            }
            return xReader.LocalName;
        }

        /// <summary>
        /// Returns the element content as markup and leaves the reader on the element's end tag, so
        /// the next Read reaches the following sibling even with no whitespace between them. Any
        /// attribute reads must happen before this call.
        /// </summary>
        private string getXMLValue(XmlReader xReader)
        {
            // The subtree reader starts before the element, so one Read is needed to position it
            // on the element before reading its inner markup.
            XmlReader subtree = xReader.ReadSubtree();
            subtree.Read();
            string value = subtree.ReadInnerXml();
            // Closing the subtree moves the outer reader to the element's end tag, which the main
            // loops skip as an end element.
            subtree.Close();
            return value;
        }

        /// <summary>
        /// Finds the ProtocolName property of the nearest ancestor in the configuration tree. It
        /// returns an empty string when the object is not part of that tree, when the root is
        /// reached first, or when any step throws.
        /// </summary>
        private string GetProtocol(IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject configurationNso = null;
            // When another structure is active, the object is mapped into the Configuration
            // structure through its data object. This only happens if that object's structure
            // types include Configuration.
            if (!nso.Kernel.Navigator.ActiveStructure.Equals(DataStructureType.Configuration))
            {
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure structure = null;
                foreach (IPCMNavigatorStructure candidate in structures)
                {
                    if (candidate.StructureType.Equals(DataStructureType.Configuration))
                    {
                        structure = candidate;
                        break;
                    }
                }
                try
                {
                    // The cast, or a missing Configuration structure leaving structure null, can
                    // throw. Both cases end in the catch and return an empty string.
                    if (((DataStructureObject) nso.Dso).DataStructureTypeCollection.Contains(DataStructureType.Configuration))
                    {
                        configurationNso = structure.GetObject(nso.Dso);
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
            else
            {
                configurationNso = nso;
            }
            // Starts with the object itself, so a ProtocolName on the starting object wins over
            // any on its ancestors.
            while (configurationNso != null)
            {
                if (configurationNso.Dso.DataStructureObjectType.Equals(DataStructureObjectType.Root))
                {
                    break;
                }
                if (configurationNso.Dso.HasProperty("ProtocolName"))
                {
                    return (string) configurationNso.Dso.GetPropertyValue("ProtocolName");
                }
                configurationNso = configurationNso.GetParent();
            }
            return "";
        }

        /// <summary>
        /// Walks up from the given object to the device object that owns it and returns null on
        /// failure. Monitoring objects stop at a DeviceInstance or RemoteDeviceRTU. Configuration
        /// objects stop at a RemoteDeviceRTU when the protocol starts with "IEC61850" and at a
        /// DeviceInstance otherwise.
        /// </summary>
        private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject parent = selectedNso;
            try
            {
                // A null selectedNso throws here and reaches the catch, which returns null. This
                // is how Format behaves for the short constructor.
                if (selectedNso.StructureType == DataStructureType.Monitoring)
                {
                    // The starting object is tested first, so an object that already is a device
                    // is returned as itself.
                    while ((parent.Dso.DataStructureObjectType != DataStructureObjectType.DeviceInstance) && (parent.Dso.DataStructureObjectType != DataStructureObjectType.RemoteDeviceRTU))
                    {
                        parent = parent.GetParent();
                        if ((parent == null) || (parent.Dso.DataStructureObjectType == DataStructureObjectType.Root))
                        {
                            parent = null;
                            break;
                        }
                    }
                    return parent;
                }
                if (selectedNso.StructureType == DataStructureType.Configuration)
                {
                    string protocol = this.GetProtocol(selectedNso);
                    // GetProtocol returns an empty string when no protocol is found, and such
                    // objects take the DeviceInstance path.
                    if (!protocol.StartsWith("IEC61850"))
                    {
                        while (parent.Dso.DataStructureObjectType != DataStructureObjectType.DeviceInstance)
                        {
                            parent = parent.GetParent();
                            if ((parent == null) || (parent.Dso.DataStructureObjectType == DataStructureObjectType.Root))
                            {
                                parent = null;
                                break;
                            }
                        }
                        return parent;
                    }
                    // IEC61850 configurations look for the RemoteDeviceRTU ancestor instead.
                    while (parent.Dso.DataStructureObjectType != DataStructureObjectType.RemoteDeviceRTU)
                    {
                        parent = parent.GetParent();
                        if ((parent == null) || (parent.Dso.DataStructureObjectType == DataStructureObjectType.Root))
                        {
                            parent = null;
                            break;
                        }
                    }
                    return parent;
                }
                // Objects in any structure other than Monitoring or Configuration have no device
                // ancestor here.
                return null;
            }
            catch
            {
                // Any exception during the walk, such as an object without a data object, makes
                // the result null.
                parent = null;
            }
            return parent;
        }

        /// <summary>
        /// The accessors below return the values stored by the constructor, without further parsing
        /// or lookup.
        /// </summary>
        public string AttributeName()
        {
            return this.attributeName;
        }

        public ParameterFunction Category()
        {
            return this.datacategory;
        }

        public string Caption()
        {
            return this.caption;
        }

        /// <summary>
        /// Index-aligned with Values. Entries are resource strings, or raw textID values when no
        /// resource manager was given.
        /// </summary>
        public ArrayList Descriptions()
        {
            return this.descriptions;
        }

        public string Description()
        {
            return this.description;
        }

        public string DefaultValue()
        {
            return this.defaultValue;
        }

        public Hashtable DependentParameters()
        {
            return this.dependentParameters;
        }

        public double MinValue()
        {
            return this.minValue;
        }

        public double MaxValue()
        {
            return this.maxValue;
        }

        public string OnlineHelpRef()
        {
            return this.helpKey;
        }

        public string OwnerSettingGroup()
        {
            return this.ownerGroup;
        }

        public double Step()
        {
            return this.step;
        }

        public string Transducer()
        {
            return this.transducer;
        }

        public string Type()
        {
            return this.type;
        }

        public string Unit()
        {
            return this.unit;
        }

        public string UnitConversion()
        {
            return this.unitConversion;
        }

        public string Use()
        {
            return this.use;
        }

        /// <summary>
        /// The 3 by 3 array itself. Rows at or above the number of Access elements read stay null.
        /// </summary>
        public string[,] Access()
        {
            return this.access;
        }

        /// <summary>
        /// Enum value attributes as strings, paired by index with Descriptions.
        /// </summary>
        public ArrayList Values()
        {
            return this.values;
        }

        public ArrayList Visible()
        {
            return this.visible;
        }
    }
}
