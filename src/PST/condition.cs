/*
 * Evaluates numeric conditions on PCM parameters and builds parameter menu trees from XML.
 * ConditionResolver reads a parameter's value, edited or stored, through the parameter data server
 * and compares it with a literal or with another parameter's value, minimum or maximum, recording
 * the parameters it reads. For a complex condition it parses commonSA:Condition elements into a
 * table of numbered nodes and folds OR, AND and NOT from the leaves up to node 0. The result is
 * fixed in the constructor and read afterwards through IsConditionTrue, ConditionsRead and
 * DependentParameters. MenuBuilder finds the menu section of a FUNCTION object in an XmlDocument,
 * may wrap it under a node taken from the matching FUNCTIONGROUP, and turns each entry into a
 * ParameterMenu.
 */
using System;
using System.Globalization;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.Data.EnumTypes;

using System.Collections;
using System.Xml;
using System.Resources;


namespace PST
{
	/// <summary>
	/// Evaluates one condition, simple or complex, entirely inside its constructor; afterwards the
	/// instance only holds the result, the count of conditions read and the parameters the
	/// condition depends on.
	/// </summary>
	public class ConditionResolver
	{
		/// <summary>
		/// Highest node key handed out so far in the complex table; keys grow as elements are read,
		/// so every child key is larger than its parent's.
		/// </summary>
		private int counter;
		/// <summary>
		/// Final result set by the constructor; false when any step of a simple evaluation threw.
		/// </summary>
		private bool condition;
		/// <summary>
		/// Counts simple conditions that reached the comparison plus each nested node element; a
		/// simple condition whose lookup or parse failed is not counted.
		/// </summary>
		private int condsDone;
		/// <summary>
		/// Keys reserved for child elements not yet read; each commonSA:Condition element takes the
		/// key on top. Keys are pushed in ascending order, so with three children the keys 1, 2, 3
		/// are pushed and the first element read becomes key 3. Key 0 is pushed first and stays at
		/// the bottom.
		/// </summary>
		private Stack childStack = new Stack();
		/// <summary>
		/// Maps an int key to a Hashtable with "Condition" (an operator string, later replaced by
		/// its bool, or a bool for a simple condition) and "ChildNodes" (an ArrayList of child
		/// keys). Key 0 is the root.
		/// </summary>
		private Hashtable complexConditionTable = new Hashtable();
		/// <summary>
		/// Chooses GetEditedParameter over GetParameter for every lookup in this resolver.
		/// </summary>
		private bool accountEditedParameters = true;
		/// <summary>
		/// Parameter name to the property the condition read ("Value", or the ref_attr given for a
		/// reference parameter); only the first property recorded per name is kept.
		/// </summary>
		private Hashtable dependentParameters = new Hashtable();
		

		private IParameterDataServer parameterDataServer;
		/// <summary>
		/// Fixed '.' decimal and ',' group separators so that parsing does not depend on the
		/// current culture; for example "1,234.5" parses to 1234.5.
		/// </summary>
		private NumberFormatInfo provider;
		
		/// <summary>
		/// (Constructor)Sets object with the initial condition that is to be resolved. This is for 
		/// simple conditions. 
		/// Dev_Notes:
		/// Simple conditions are the conditions that just can have conditions. In simple conditions
		/// logical operators (i.e. AND, OR and NOT) are not applicable.
		/// </summary>
		/// <param name="param">(Required) Text that is parameter to the simple condition 
		/// that is to be resolved</param>
		/// <param name="oper">(Required) Operator that is part of the simple condition that 
		/// is to be resolved</param>
		/// <param name="val">(Required) Value that is part of the simple condition that
		/// is to be  resolved.
		/// </param>
		public ConditionResolver(IPCMNavigatorStructureObject nso, string param, string oper, string val, string refParam, string refAttr, IParameterDataServer parameterDataServer, bool accountEditedParameters)
		{
			this.provider = new NumberFormatInfo();
			this.provider.NumberDecimalSeparator = ".";
			this.provider.NumberGroupSeparator = ",";
			this.parameterDataServer = parameterDataServer;
			this.accountEditedParameters = accountEditedParameters;
			
			// Evaluation runs here, so the object is complete once the constructor returns;
			// exceptions inside the simple path are absorbed and give false.
			SimpleConstructorLogic(nso, param, oper, val, refParam, refAttr);
		}

		/// <summary>
		/// (Constructor)Sets object with the initial condition that is to be resolved. This 
		/// function is for complex conditions.
		/// Dev_Notes:
		/// The complex conditions in this case are complex because they user logical operators
		/// and many more definitions. The complex conditions are defined as an xml fragment
		/// with commonSA.Condition as the root node, that has the operator to be applied and 
		/// the child count and index information.
		/// </summary>
		/// <param name="index">(Required) Set current index into complex condition as given in the 
		/// xml fragment(&lt;commonSA:Condition index="0" operator="OR" childCount="3"/&gt;).
		/// If called the first time set this to 0 or Null string </param>
		/// <param name="oper">(Required) Set current operator into complex condition as before
		/// declared(OR in the above xml fragment)</param>
		/// <param name="xmlFrag">(Required) Set above xml document fragment.</param>
		public ConditionResolver(IPCMNavigatorStructureObject nso, int childCount, string index, string oper, string xmlFrag, IParameterDataServer parameterDataServer, bool accountEditedParameters)
		{
			this.provider = new NumberFormatInfo();
			this.provider.NumberDecimalSeparator = ".";
			this.provider.NumberGroupSeparator = ",";
			this.parameterDataServer = parameterDataServer;
			this.accountEditedParameters = accountEditedParameters;
			
			// Unlike the simple path, errors while building or folding the table, such as a
			// duplicate key, a NOT with two children or malformed XML, leave this constructor as
			// exceptions.
			ComplexConstructorLogic(nso, childCount, index, oper, xmlFrag);
		}

		private void SimpleConstructorLogic(IPCMNavigatorStructureObject nso, string param, string oper, string val, string refParam, string refAttr)
		{
			condition = SimpleConditionResolver(nso, param, oper,  val, refParam, refAttr);
		}

		/// <summary>
		/// Creates root node 0 from the passed operator and reserves keys 1 to childCount for its
		/// children, then fills the table from the fragment and folds it. Key 0 lies under the
		/// reserved keys, so it is popped only if the fragment holds more elements than were
		/// reserved.
		/// </summary>
		private void ComplexConstructorLogic(IPCMNavigatorStructureObject nso, int childCount, string index, string oper, string xmlFrag)
		{
			Hashtable currentNode = new Hashtable();
			currentNode.Add("Condition", oper);
			ArrayList childNodes = new ArrayList();
			counter=0;
			childStack.Push(0);
			for(int i=0;i<childCount;i++)
			{
				childNodes.Add(i+1);
				counter++;
				childStack.Push(counter);
			}
			
			currentNode.Add("ChildNodes", childNodes);
			complexConditionTable.Add(0, currentNode);
			BuildComplexConditionTable(nso, xmlFrag);
			condition = ComplexConditionResolver();
		}

		/// <summary>
		/// Compares the named parameter's value with a right-hand value, or returns false if any
		/// lookup or conversion throws. The right-hand side is val when it parses as a number,
		/// otherwise the reference parameter's minimum, maximum or current value chosen by refAttr.
		/// Example: a value of 7 with "&gt;=" and val "5" gives 7 &gt;= 5, true.
		/// </summary>
		private bool SimpleConditionResolver(IPCMNavigatorStructureObject nso, string paramName, string operatorString, string val, string refParamName, string refAttr)
		{
			try
			{
				// adding this parameter name to dependency list.
				AddParameterToDependencyTable(paramName, "Value");

				double paramValue = 0;

				if(accountEditedParameters)
				{
					IEditedParameter par = null;
					// If the parameter is not on nso itself, the fallback searches FUNCTION nodes
					// under the enclosing IED or COMMSUBNETEXT node; a null parent or a fruitless
					// search leaves par null, and GetValue then throws into the outer catch.
					try
					{
						par = parameterDataServer.GetEditedParameter(nso, paramName);
					}
					catch
					{
						par = GetDependencyEditedParameter(GetParentIEDNso(nso), paramName);
					}
					// The value goes through ToString and is parsed with the fixed provider, so a
					// value whose text is not a number makes the condition false.
					paramValue = Convert.ToDouble(par.GetValue().ToString(),provider);
				}
				else
				{
					IParameter par = null;
					try
					{
						par = parameterDataServer.GetParameter(nso, paramName);
					}
					catch
					{
						par = GetDependencyParameter(GetParentIEDNso(nso), paramName);
					}
					paramValue = Convert.ToDouble(par.GetValue().ToString(),provider);
				}

				double refParamValue = 0;

				// here is the code to extract the reference parameter value.
				try
				{				
					// A missing value is no number when a reference parameter is given.
					if(val == null && refParamName != null)
						throw new FormatException();
					refParamValue = Convert.ToDouble(val,provider);
				}
				catch
				{
					//adding this parameter name to dependency list.
					AddParameterToDependencyTable(refParamName, refAttr);
					// The reference lookups have no parent-IED fallback: if refParamName is not
					// found on nso, the exception reaches the outer catch and the condition is
					// false. Any refAttr other than "min" or "max", null included, reads the
					// current value.
					if(refAttr == "min")
					{
						if(accountEditedParameters)
						{
							IEditedParameter par = parameterDataServer.GetEditedParameter(nso, refParamName);
							refParamValue = Convert.ToDouble(par.TypeData.MinimumValue.ToString(),provider);
						}
						else
						{
							IParameter par = parameterDataServer.GetParameter(nso, refParamName);
							refParamValue = Convert.ToDouble(par.TypeData.MinimumValue.ToString(),provider);
						}
					}
					else if(refAttr == "max")
					{
						if(accountEditedParameters)
						{
							IEditedParameter par = parameterDataServer.GetEditedParameter(nso, refParamName);
							refParamValue = Convert.ToDouble(par.TypeData.MaximumValue.ToString(),provider);
						}
						else
						{
							IParameter par = parameterDataServer.GetParameter(nso, refParamName);
							refParamValue = Convert.ToDouble(par.TypeData.MaximumValue.ToString(),provider);
						}
					}
					else
					{
						if(accountEditedParameters)
						{
							IEditedParameter par = parameterDataServer.GetEditedParameter(nso, refParamName); 
							refParamValue = Convert.ToDouble(par.GetValue().ToString(),provider);
						}
						else
						{
							IParameter par = parameterDataServer.GetParameter(nso, refParamName); 
							refParamValue = Convert.ToDouble(par.GetValue().ToString(),provider);
						}
					}
				}

				// Counted only when both sides were obtained; the comparison itself cannot throw.
				condsDone++;
				return ConditionExecutor(paramValue,operatorString, refParamValue);
			}
			catch{return false;}
		}
		
		/// <summary>
		/// This function adds the current parameter property to the hashtable.
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="property"></param>
		private void AddParameterToDependencyTable(string parameterName, string property)
		{
			try
			{
				// First write wins, so a later read of the same name with another property is not
				// recorded. A null name makes the Hashtable throw, which the empty catch swallows.
				if(!dependentParameters.ContainsKey(parameterName))
					dependentParameters.Add(parameterName,property);
			}
			catch{}
		}

		/// <summary>
		/// Folds operator nodes into bools from the highest key down to 0. Since every child key is
		/// larger than its parent's, a node's children already hold bools when it is reached. The
		/// loop also relies on keys running 0 to Count-1 without gaps, which holds when each
		/// childCount matches the elements that follow. Returns node 0's bool.
		/// </summary>
		private bool ComplexConditionResolver()
		{
			// Evaluate all conditions this data structure object holds
			for(int i=(complexConditionTable.Count)-1;i>-1;i--)
			{
				Hashtable tempNode = (Hashtable) complexConditionTable[i];
				// Simple conditions were stored as bools and are skipped; only operator strings
				// are folded.
				if(tempNode["Condition"].GetType() != typeof(bool))
				{
					bool tempBool = false;
					// Operator names are matched case-sensitively; any other string leaves the
					// node false. An OR with no children is false, an AND with no children true.
					// Example: children true and false give OR true and AND false.
					if(tempNode["Condition"].ToString().Equals("OR"))
					{
						tempBool = false;
						foreach(object o in (ArrayList) tempNode["ChildNodes"])
							if((bool)((Hashtable)complexConditionTable[(int)o])["Condition"])
								tempBool = true;
					}
					else if(tempNode["Condition"].ToString().Equals("AND"))
					{
						tempBool = true;
						foreach(object o in (ArrayList) tempNode["ChildNodes"])
							if(!(bool)((Hashtable)complexConditionTable[(int)o])["Condition"])
								tempBool = false;
					}
					else if(tempNode["Condition"].ToString().Equals("NOT"))
					{
						// A NOT with no children stays false; with one child it is that child's
						// negation. The exception below is not caught here or in the constructor.
						tempBool = false;
						//Check if NOT condition has more than 1 child
						if(((ArrayList) tempNode["ChildNodes"]).Count > 1)
							throw new Exception("NOT operator can't have more than 1 child.");
						foreach(object o in (ArrayList) tempNode["ChildNodes"])
						{
							if(!(bool)((Hashtable)complexConditionTable[(int)o])["Condition"])
								tempBool = true;
							if((bool)((Hashtable)complexConditionTable[(int)o])["Condition"])
								tempBool = false;
						}
					}
					// Replacing the operator with its bool lets the parent read this node as a
					// child later in the loop.
					tempNode["Condition"] = tempBool;
				}
			}
			return (bool)((Hashtable)complexConditionTable[0])["Condition"];
		}
		
		/// <summary>
		/// Reads the fragment as element content and adds one table entry per commonSA:Condition
		/// start tag, keyed by the top of childStack. A type="node" element reserves the next
		/// childCount keys for its own children and recurses into its inner XML; any other element
		/// is evaluated at once as a simple condition. Example: with keys 1 to 3 reserved, a node
		/// with childCount 2 read first takes key 3, reserves 4 and 5, and its first inner element
		/// becomes 5.
		/// </summary>
		private void BuildComplexConditionTable(IPCMNavigatorStructureObject nso, string xmlFrag)
		{
			
			XmlParserContext xc = new XmlParserContext(null,null,null, XmlSpace.None); 
			XmlTextReader xr = new XmlTextReader(xmlFrag, XmlNodeType.Element, xc);
			// With no resolver the reader does not fetch external resources named in the fragment.
			xr.XmlResolver = null;
			while(xr.Read())
			{
				// Prefix and local name are compared literally, so only elements written with the
				// commonSA prefix count; end tags are skipped.
				if(xr.Prefix.Equals("commonSA") && xr.LocalName.Equals("Condition") && xr.NodeType != XmlNodeType.EndElement)
				{
					if(xr.GetAttribute("type")=="node")
					{
						//This node is another complex condition.
						// add this node information to ComplexConditionTable.
						Hashtable currentNode = new Hashtable();
						int nodeKey = -1;
						currentNode.Add("Condition",xr.GetAttribute("operator"));
						// If the stack is empty the node is stored under -1, which the fold loop
						// never visits.
						try{nodeKey = Convert.ToInt32(childStack.Pop());}
						catch{}
						ArrayList childNodes = new ArrayList();
						// childCount is parsed on every pass; a missing or non-numeric attribute
						// throws out of the constructor.
						for(int i=0;i<int.Parse(xr.GetAttribute("childCount"));i++)
						{
							counter++;
							childNodes.Add(counter);
							childStack.Push(counter);
						}

						currentNode.Add("ChildNodes", childNodes);
						complexConditionTable.Add(nodeKey, currentNode);
						// The subtree reader leaves xr on this element's end tag, so its nested
						// conditions are read only by the recursive call, with the shared counter
						// and stack, and a sibling right after the end tag is still read.
						XmlReader subtree = xr.ReadSubtree();
						subtree.Read();
						BuildComplexConditionTable(nso, subtree.ReadInnerXml());
						subtree.Close();
						// Node elements count toward ConditionsRead as well as simple ones.
						condsDone++;
					}
					else
					{
						// This node is a simple condition
						// add this node information to ComplexConditionTable.
						Hashtable currentNode = new Hashtable();
						// Absent attributes come back as null; a null value together with a
						// ref_parameter sends the resolver to the reference path.
						currentNode.Add("Condition", SimpleConditionResolver(nso, xr.GetAttribute("parameter"), xr.GetAttribute("operator"), xr.GetAttribute("value"), xr.GetAttribute("ref_parameter"), xr.GetAttribute("ref_attr")));
						currentNode.Add("ChildNodes", new ArrayList());
						// Here an empty stack makes Pop throw out of the constructor, as there is
						// no catch like the one in the node branch.
						complexConditionTable.Add(childStack.Pop(), currentNode);
					}
				}
			}
			xr.Close();
		}

		/// <summary>
		/// Applies the operator to the two values; an unknown or null operator gives false. BWAND
		/// rounds each value to a byte and is true when they share a set bit: 6 and 3 give 2, true,
		/// while 4 and 3 give 0, false. A value outside 0 to 255 overflows and gives false.
		/// </summary>
		private static bool ConditionExecutor(double parameterValue1, string operatorString, double parameterValue2)
		{
			switch(operatorString)
			{
				case "==":
					if(parameterValue1 == parameterValue2)
						return true;
					else
						return false;
				case "!=":
					if(parameterValue1 != parameterValue2)
						return true;
					else
						return false;
				case "<":
					if(parameterValue1 < parameterValue2)
						return true;
					else
						return false;
				case ">":
					if(parameterValue1 > parameterValue2)
						return true;
					else
						return false;
				case "<=":
					if(parameterValue1 <= parameterValue2)
						return true;
					else
						return false;
				case ">=":
					if(parameterValue1 >= parameterValue2)
						return true;
					else
						return false;
				case "BWAND":
					try
					{
						byte op1 = Convert.ToByte(parameterValue1);
						byte op2 = Convert.ToByte(parameterValue2);
						long res = op1 & op2;
						if(res > 0)
							return true;
						else
							return false;
					}
					catch {return false;}
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Zero or one for a simple condition; for a complex one, the simple conditions that
		/// completed plus the node elements read.
		/// </summary>
		public int ConditionsRead()
		{
			return condsDone;
		}

		/// <summary>
		/// Returns the result computed by the constructor; nothing is evaluated again here.
		/// </summary>
		public bool IsConditionTrue()
		{
			return condition;
		}
		#region Dependency helpers
		//function to determine dependency list for variant section
		public Hashtable DependentParameters()
		{
			// Returns the live table, not a copy, so changes made by the caller show up in this
			// resolver.
			return dependentParameters;
		}
		
		/// <summary>
		/// Walks up from selectedNso to the nearest node of type IED or COMMSUBNETEXT and returns
		/// selectedNso itself if it already is one. Reaching a null parent or the GLOBALROOT, or
		/// any exception on the way such as a null Dso, gives null.
		/// </summary>
		private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
		{
			IPCMNavigatorStructureObject nsoNode=selectedNso;
			try
			{
			while((nsoNode.Dso.DataStructureObjectType != DataStructureObjectType.IED) &&
				(nsoNode.Dso.DataStructureObjectType != DataStructureObjectType.COMMSUBNETEXT) )
			{
					nsoNode=nsoNode.GetParent();
				if(nsoNode == null || nsoNode.Dso.DataStructureObjectType == DataStructureObjectType.GLOBALROOT)	
					{
						nsoNode = null;
						break;
					}
			}
			}
			catch
			{
				nsoNode = null;
			}
			return nsoNode;
		}

		/// <summary>
		/// Depth-first search for the parameter on FUNCTION nodes below funcNso, returning the
		/// first hit in child order or null. A FUNCTION node is only queried, never descended into,
		/// and a failed query there counts as no hit. A null funcNso throws, which the caller's
		/// outer catch turns into a false condition.
		/// </summary>
		private IEditedParameter GetDependencyEditedParameter(IPCMNavigatorStructureObject funcNso, string paramName)
		{
			IEditedParameter par = null;
			if(funcNso.Dso.DataStructureObjectType == DataStructureObjectType.FUNCTION)
			{
				try
				{
					par = parameterDataServer.GetEditedParameter(funcNso, paramName);
					return par;
				}
				catch
				{}
			}
			else
			{
				IPCMNavigatorStructureObject[] nsoChildren = funcNso.GetAllNodesOnObject();
				foreach (IPCMNavigatorStructureObject nsoChild in nsoChildren)
				{
					par = GetDependencyEditedParameter(nsoChild, paramName);
					if (par != null)
						return par;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Checks only the children of funcNso and recurses into the other children. FUNCTION nodes
		/// are tested one level down, unlike the edited variant.
		/// </summary>
		private IParameter GetDependencyParameter(IPCMNavigatorStructureObject funcNso, string paramName)
		{
			// A null funcNso throws at GetAllNodesOnObject, which the caller's outer catch turns
			// into a false condition.
			IParameter par = null;
			IPCMNavigatorStructureObject[] nsoChildren = funcNso.GetAllNodesOnObject();
			foreach (IPCMNavigatorStructureObject nsoChild in nsoChildren)
			{
				if(nsoChild.Dso.DataStructureObjectType == DataStructureObjectType.FUNCTION)
				{
					try
					{
						par = parameterDataServer.GetParameter(nsoChild, paramName);
						return par;
					}
					catch
					{}
				}
				else
				{
					par = GetDependencyParameter(nsoChild, paramName);
					if (par != null)
						return par;
				}
			}
			return null;
		}

		#endregion
	}

	/// <summary>
	/// Turns the commonSA XML of a function into a ParameterMenu tree: GetMenu picks the XML node
	/// whose children become the menu, along with the names and captions around it, and
	/// MenuBuilderForSCL copies that node's element tree into ParameterMenu objects.
	/// </summary>
	public class MenuBuilder
	{
		public MenuBuilder()
		{
		}

		/// <summary>
		/// Scans commonSA:Object elements in document order. A FUNCTION object supplies menuName
		/// (its upper-cased commonSA:Name), the caption from its commonSA:Node and the menu root
		/// node; a later FUNCTIONGROUP whose commonSA:Name matches menuName supplies the name and
		/// caption of an outer wrapper. Returns null for a null document. Every commonSA:Object
		/// needs a type attribute, which is read without a null check.
		/// </summary>
		public IParameterMenu GetMenu(XmlDocument xmlDocument,ResourceManager resourceManager)
		{
			XmlNode node= null;
			string sName="unknown";
			string menuName="";
			string rebNodeName="";
			string rebNodeCaption="";
			string rebNodeDescription="";
			bool flagObject=false;
			bool flagRebNode=false;
			bool menuLevelAdded = false;

			if(xmlDocument==null)
				return null;
			// GetElementsByTagName matches the qualified name, so the prefix must be written as
			// commonSA.
			foreach(XmlNode objNode in xmlDocument.GetElementsByTagName("commonSA:Object"))
			{
				// Stops once both a final menu match and the wrapper data are found; until then
				// later FUNCTION objects can replace node and sName.
				if(flagRebNode && flagObject)
					break;
				
				
				// flagObject is set only when menuName also equals the commonSA:Menu id, so a
				// FUNCTION whose menu is picked with a different id still lets later FUNCTION
				// objects be examined.
				if(!flagObject && string.Compare(objNode.Attributes["type"].Value,"FUNCTION",true)==0)
				{
					foreach(XmlNode objChildNode in objNode.ChildNodes)
					{
						if(objChildNode.NodeType == XmlNodeType.Comment)
							continue;

						if(objChildNode.Name.Equals("commonSA:Name"))
						{
							try
							{
								menuName=objChildNode.InnerText.ToUpper();
							}
							catch{}
							continue;
						}
						if(objChildNode.Name.Equals("commonSA:Node"))
						{
							try
							{
								// Prefers the resource string for descId, then descId itself.
								// rebNodeDescription is not cleared between objects, so the id
								// fallback below runs only while it is still empty; any exception,
								// such as a missing id, leaves the caption unchanged.
								if(objChildNode.Attributes["descId"] != null)
									if(resourceManager != null && resourceManager.GetString(objChildNode.Attributes["descId"].Value) != null)
										rebNodeDescription = resourceManager.GetString(objChildNode.Attributes["descId"].Value);
									else
										rebNodeDescription = objChildNode.Attributes["descId"].Value;
							}
							catch{}
							try
							{
								if(rebNodeDescription == null || rebNodeDescription == "")
									if(resourceManager != null && resourceManager.GetString(objChildNode.Attributes["id"].Value) != null)
									    rebNodeDescription = resourceManager.GetString(objChildNode.Attributes["id"].Value);
									else
										rebNodeDescription = objChildNode.Attributes["id"].Value;
							}
							catch{}
							continue;
						}
						if(objChildNode.Name.Equals("commonSA:Menu"))
						{
							// Every branch of this loop ends in break, so only the first
							// non-comment child of commonSA:Menu is examined. The root depends on
							// that entry's shape: the entry or its first child when its name
							// matches menuName, its first child when the tree is three levels
							// deep, the entry when two levels deep, and the commonSA:Menu element
							// otherwise.
							foreach(XmlNode menuNode in objChildNode.ChildNodes)
							{
								if(menuNode.NodeType == XmlNodeType.Comment)
									continue;
								if(string.Compare(menuNode.Attributes["name"].Value,menuName,true)==0)
								{
									node=menuNode;
									// sName is the resource string for the id when one exists,
									// else the id itself; the same pattern recurs in each branch
									// below.
									if(resourceManager != null && resourceManager.GetString(menuNode.Attributes["id"].Value) != null)
										sName = resourceManager.GetString(menuNode.Attributes["id"].Value);
									else
										sName = menuNode.Attributes["id"].Value;
									if(string.Compare(menuName,objChildNode.Attributes["id"].Value,true)==0)
										flagObject=true;
									break;
								}
								if(menuNode.HasChildNodes)
								{
									XmlNode tempNode=GetFirstNonCommentChildNode(menuNode);
									if(tempNode!=null
										&& tempNode.Attributes != null
										&& tempNode.Attributes["name"] != null
										&& string.Compare(tempNode.Attributes["name"].Value,menuName,true)==0)
									{
										node=tempNode;
										if(resourceManager != null && resourceManager.GetString(tempNode.Attributes["id"].Value) != null)
											sName = resourceManager.GetString(tempNode.Attributes["id"].Value);
										else
											sName = tempNode.Attributes["id"].Value;
										if(string.Compare(menuName,objChildNode.Attributes["id"].Value,true)==0)
											flagObject=true;
										break;
									}
									else if(tempNode!=null && tempNode.HasChildNodes)
									{
										tempNode=GetFirstNonCommentChildNode(tempNode);
										if(tempNode.HasChildNodes)
										{
											node=GetFirstNonCommentChildNode(menuNode);
											if(resourceManager != null && resourceManager.GetString(GetFirstNonCommentChildNode(menuNode).Attributes["id"].Value) != null)
												sName = resourceManager.GetString(GetFirstNonCommentChildNode(menuNode).Attributes["id"].Value);
											else
												sName = GetFirstNonCommentChildNode(menuNode).Attributes["id"].Value;
											if(string.Compare(menuName,objChildNode.Attributes["id"].Value,true)==0)
												flagObject=true;
											break;
										}
										else
										{
											node=GetFirstNonCommentChildNode(objChildNode);
											if(resourceManager != null && resourceManager.GetString(GetFirstNonCommentChildNode(objChildNode).Attributes["id"].Value) != null)
												sName = resourceManager.GetString(GetFirstNonCommentChildNode(objChildNode).Attributes["id"].Value);
											else
												sName = GetFirstNonCommentChildNode(objChildNode).Attributes["id"].Value;
											if(string.Compare(menuName,objChildNode.Attributes["id"].Value,true)==0)
												flagObject=true;
											break;
										}
									}
									else
									{
										// The Menu element itself becomes the root; when its id
										// matches menuName, menuLevelAdded makes GetMenu wrap the
										// result in the FUNCTIONGROUP node.
										node=objChildNode;
										if(resourceManager != null && resourceManager.GetString(objChildNode.Attributes["id"].Value) != null)
											sName = resourceManager.GetString(objChildNode.Attributes["id"].Value);
										else
											sName = objChildNode.Attributes["id"].Value;
										if(string.Compare(menuName,objChildNode.Attributes["id"].Value,true)==0)
										{
											flagObject=true;
											menuLevelAdded=true;
										}
										break;
									}
								}
								else
								{
									// A leaf entry also makes the whole commonSA:Menu the root.
									// Its name comes from the resource for the id of the Object's
									// first non-comment child, else the Menu element's id, else
									// its name attribute.
									node=objChildNode;
									if(resourceManager != null && GetFirstNonCommentChildNode(objNode).Attributes["id"] != null && resourceManager.GetString(GetFirstNonCommentChildNode(objNode).Attributes["id"].Value) != null)
										sName = resourceManager.GetString(GetFirstNonCommentChildNode(objNode).Attributes["id"].Value);
									else if(node.Attributes["id"] != null)
										sName = node.Attributes["id"].Value;
									else
										sName = node.Attributes["name"].Value;
									
									if(string.Compare(menuName,objChildNode.Attributes["id"].Value,true)==0)
									{
										flagObject=true;
										menuLevelAdded=true;
									}
									break;
								}
							}
						}
					}
				}
				// Matching depends on menuName, so only a FUNCTIONGROUP that follows the FUNCTION
				// object setting it can match; the comparison ignores case because menuName was
				// upper-cased.
				if(!flagRebNode && string.Compare(objNode.Attributes["type"].Value,"FUNCTIONGROUP",true)==0)
				{
					foreach(XmlNode fGroupChildNode in objNode.ChildNodes)
					{
						if(fGroupChildNode.NodeType == XmlNodeType.Comment)
							continue;
						if(fGroupChildNode.Name.Equals("commonSA:Name"))
						{
							try
							{
								if(string.Compare(fGroupChildNode.InnerText,menuName,true)==0)
								{
									// The group's first commonSA:Node child supplies the wrapper's
									// name and caption; a missing name attribute throws into the
									// outer catch and leaves flagRebNode unset.
									foreach(XmlNode pChildNode in fGroupChildNode.ParentNode.ChildNodes)
									{
										if(pChildNode.Name.Equals("commonSA:Node"))
										{
											rebNodeName = pChildNode.Attributes["name"].Value;
											try
											{
												if(pChildNode.Attributes["descId"] != null)
													if(resourceManager != null && resourceManager.GetString(pChildNode.Attributes["descId"].Value) != null)
														rebNodeCaption = resourceManager.GetString(pChildNode.Attributes["descId"].Value);
													else
														rebNodeCaption = pChildNode.Attributes["descId"].Value;
											}
											catch{}
											try
											{
												if(rebNodeCaption == null || rebNodeCaption == "" )
													if(resourceManager != null && resourceManager.GetString(pChildNode.Attributes["id"].Value) != null)
														rebNodeCaption = resourceManager.GetString(pChildNode.Attributes["id"].Value);
													else
														rebNodeCaption = pChildNode.Attributes["id"].Value;
											}
											catch{}
											flagRebNode=true;
											break;
										}
									}
								}
							}
							catch{}
						}
					}
				}
			}

			// sName stays "unknown", and the menu empty, when no matching menu entry is found.
			ParameterMenu parameterMenu = new ParameterMenu(sName);
			// The caption comes from the FUNCTION's commonSA:Node, not from the menu entry that
			// gave sName.
			parameterMenu.Caption = rebNodeDescription;
			if(node != null)
				MenuBuilderForSCL(node,parameterMenu,resourceManager);
			// Set only when the Menu element itself was chosen as root. The wrapper gets
			// rebNodeName and rebNodeCaption, both empty if no FUNCTIONGROUP matched; addMenu does
			// not set Parent, so the inner menu's Parent stays null.
			if(menuLevelAdded)
			{
				ParameterMenu parameterMenuWithREBNode = new ParameterMenu(rebNodeName);
				parameterMenuWithREBNode.Caption = rebNodeCaption;
				parameterMenuWithREBNode.addMenu(parameterMenu);
				return parameterMenuWithREBNode;
			}
			else
				return parameterMenu;
		}
		
		/// <summary>
		/// Recursively adds one ParameterMenu per non-comment child of node under menu, named by
		/// its name attribute and captioned from the id resource or the id, both read without null
		/// checks. menuType "menu_item_nolink" or "menu_header", or no menuType and no link, gives
		/// an entry without a linked parameter; any other entry takes its link attribute as
		/// LinkedParameter and so must carry one.
		/// </summary>
		private void MenuBuilderForSCL(XmlNode node, IParameterMenu menu,ResourceManager resourceManager)
		{
			foreach(XmlNode objChildNode in node.ChildNodes)
			{
				if(objChildNode.NodeType == XmlNodeType.Comment)
					continue;
				bool noLink = false;
				bool menuHeader = false;
				bool menuItem = true;
				try
				{
					if(objChildNode.Attributes["menuType"] != null)
					{
						if(objChildNode.Attributes["menuType"].Value.Equals("menu_item_nolink"))
						{
							noLink = false;
							menuHeader = true;
							menuItem = false;
						}
						else if(objChildNode.Attributes["menuType"].Value.Equals("menu_header"))
						{
							noLink = true;
							menuHeader = false;
							menuItem = false;
						}
					}
					else if(objChildNode.Attributes["link"] == null)
					{
						noLink = false;
						menuHeader = true;
						menuItem = false;
					}
				}
				catch{}
				ParameterMenu parameterMenu = new ParameterMenu(objChildNode.Attributes["name"].Value);
				if(resourceManager != null && resourceManager.GetString(objChildNode.Attributes["id"].Value) != null)
					parameterMenu.Caption = resourceManager.GetString(objChildNode.Attributes["id"].Value);
				else
					parameterMenu.Caption = objChildNode.Attributes["id"].Value;
				if(parameterMenu.Caption == null)
					parameterMenu.Caption= objChildNode.Attributes["name"].Value;

				// Parent links point back up the tree; the top menu passed in from GetMenu keeps
				// whatever parent it had.
				parameterMenu.Parent=menu;
				
				if(menuHeader || noLink)
					parameterMenu.LinkedParameter=null;
				if(menuItem)
					parameterMenu.LinkedParameter=objChildNode.Attributes["link"].Value;

				((ParameterMenu)menu).addMenu(parameterMenu);

				// Descends into any entry with child nodes, so nested XML entries become submenus
				// of this entry.
				if(objChildNode.HasChildNodes)
					MenuBuilderForSCL(objChildNode,parameterMenu,resourceManager);
			}
		}
		
		/// <summary>
		/// Returns the first child that is not a comment, or null if there is none.
		/// </summary>
		private XmlNode GetFirstNonCommentChildNode(XmlNode node)
		{
			foreach(XmlNode childNode in node)
			{
				if(childNode.NodeType != XmlNodeType.Comment)
					return childNode;
			}
			return null;
		}
	}

	/// <summary>
	/// Plain tree node for IParameterMenu: the name is fixed at construction, the caption and
	/// linked parameter can be set, and children are appended by addMenu in call order. Adding a
	/// child does not set its Parent.
	/// </summary>
	public class ParameterMenu : IParameterMenu
	{
		string menuName = "";
		string menuCaption = "";
		string linkedParameter = null;
		ArrayList menuItems = new ArrayList();
		IParameterMenu parent = null;

		public ParameterMenu(string name)
		{
			menuName = name;
		}

		public void addMenu(IParameterMenu newMenu)
		{
			if(menuItems == null)
				menuItems = new ArrayList();
			menuItems.Add(newMenu);
		}

		public IParameterMenu[] Menus
		{
			get
			{
				// Builds a new array on each call, so changes to the returned array do not alter
				// the item list.
				return (IParameterMenu[])menuItems.ToArray(typeof(IParameterMenu));
			}
		}

		public string Name		
		{	
			get
			{
				return menuName;
			}
		}


		public IParameterMenu Parent		
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}

		public string LinkedParameter
		{
			get
			{
				return linkedParameter;
			}
			set
			{
				linkedParameter = value;
			}
		}

		public string Caption
		{
			get
			{
				return menuCaption;
			}
			set
			{
				menuCaption = value;
			}
		}
	}
}
