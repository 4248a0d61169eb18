/*
 * ParameterData answers type-metadata queries for one parameter, such as name, caption, type,
 * default, access rows, limits and choice lists, mostly by delegating to a ParameterReader built
 * from the case text, parameter data and resource manager. Setting Parameter must come first,
 * because it creates the reader that every getter uses and subscribes to change events of each
 * dependent parameter the reader lists. When a dependency changes, the reader is rebuilt and
 * typeDataChanged is raised. Dependencies not found on the owner are searched for below the
 * owner's enclosing IED node.
 */
using System;
using System.Collections;
using System.Resources;
using System.Runtime.CompilerServices;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;



namespace PST
{
  public class ParameterData : IParameterTypeData_v11
  {
    /// <summary>
    /// Used only by DefaultValue, for DATETIME parameters whose reader supplies no default.
    /// </summary>
    DateTime defaultDate = new DateTime(1972,1,1);
    /// <summary>
    /// Null until Parameter is set, so every reader-backed getter throws before that; it is
    /// replaced whenever a dependency changes.
    /// </summary>
    ParameterReader parameterReader;

    private IParameter parameter;
    string paramData;
    string cases;
    ResourceManager resourceManager; 

    private TypeDataEventHandler typeDataChangedHandler;
    private IParameterDataServer iParameterDataServer;
    /// <summary>
    /// Chooses between the edited and plain lookups on the data server and between the two
    /// value-change event types.
    /// </summary>
    private bool isEditedParameter;

    public ParameterData(string cases, string paramData, ResourceManager resourceManager)
    {
      this.cases = cases;
      this.paramData = paramData;
      this.resourceManager = resourceManager;
    }

    /// <summary>
    /// The Synchronized accessors lock on this instance, so concurrent subscribe and unsubscribe
    /// calls do not lose handlers in the combined delegate.
    /// </summary>
    public event TypeDataEventHandler typeDataChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add 
      { 
        this.typeDataChangedHandler = (TypeDataEventHandler) Delegate.Combine(this.typeDataChangedHandler, value);
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove 
      {
        this.typeDataChangedHandler = (TypeDataEventHandler) Delegate.Remove(this.typeDataChangedHandler, value);
      }
    }

    public IParameter Parameter
    {
      get
      {
        return this.parameter;
      }
      set
      {
        this.parameter = value;

        // Checks by interface name, through reflection on the runtime type, whether the new
        // parameter is an edited one.
        if (this.Parameter.GetType().GetInterface("IEditedParameter") != null)
          isEditedParameter = true;
        else
          isEditedParameter = false;
        iParameterDataServer = parameter.ParameterDataServer;
        // The reader must exist before its DependentParameters table can be read below.
        parameterReader = new ParameterReader(cases, paramData, parameter.Owner, iParameterDataServer, isEditedParameter, resourceManager);

        if  (parameterReader.DependentParameters().Count != 0)
        {
          string paraValueOrType;
          IEditedParameter dependentEditedParameter;
          IParameter dependentParameter;

          foreach (string dependentParameterName in parameterReader.DependentParameters().Keys)
          {
            // A table value equal to "VALUE", ignoring case, subscribes to value changes; any
            // other text subscribes to type-data changes.
            paraValueOrType = parameterReader.DependentParameters()[dependentParameterName].ToString();
            if (isEditedParameter)
            {
              dependentEditedParameter = null;
              try	
              {
                // The dependency is first looked up on this parameter's own owner; if that throws,
                // the search moves to the IED node above the owner.
                dependentEditedParameter = this.iParameterDataServer.GetEditedParameter(this.parameter.Owner, dependentParameterName);
              }
              catch
              {
                dependentEditedParameter = GetDependencyEditedParameter(GetParentIEDNso(this.parameter.Owner), dependentParameterName);
              }
              if (string.Compare(paraValueOrType, "VALUE", true) == 0 )
                dependentEditedParameter.editedParameterChanged += new EditedParameterEventHandler(DependentParameterValueChanged);		                     
              else
                dependentEditedParameter.TypeData.typeDataChanged += new TypeDataEventHandler(DependentParameterTypeDataChanged);
            }
            else
            {
              dependentParameter = null;
              try	
              {
                dependentParameter = this.iParameterDataServer.GetParameter(this.parameter.Owner, dependentParameterName);
              }
              catch
              {
                dependentParameter = GetDependencyParameter(GetParentIEDNso(this.parameter.Owner), dependentParameterName);
              }
              if (string.Compare(paraValueOrType, "VALUE", true) == 0 ) 
                dependentParameter.parameterChanged += new ParameterEventHandler(DependentParameterValueChanged);
              else
                dependentParameter.TypeData.typeDataChanged += new TypeDataEventHandler(DependentParameterTypeDataChanged);
            }
          }
        }
        else
        {
          // Without dependencies the reader is never rebuilt, so the data needed only for
          // rebuilding is released.
          paramData = null;
          resourceManager = null;
        }
      }
    }


    #region Eventhandlers

    /// <summary>
    /// One handler serves both the edited and the plain value events. It rebuilds the reader so
    /// that values depending on the dependency are read again, then raises typeDataChanged with the
    /// changed dependency's native name, not this parameter's.
    /// </summary>
    private void DependentParameterValueChanged(string nativeName, DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string machineName)
    {
      parameterReader = new ParameterReader(cases, paramData, this.parameter.Owner, iParameterDataServer, isEditedParameter, resourceManager); 
      if (this.typeDataChangedHandler != null)
        this.typeDataChangedHandler(this, nativeName);
    }

    private void DependentParameterTypeDataChanged(IParameterTypeData typeData, string changeCausedBy)
    {
      // Same rebuild as for value changes; the name passed on is that of the dependency whose type
      // data changed.
      parameterReader = new ParameterReader(cases, paramData, this.parameter.Owner, iParameterDataServer, isEditedParameter, resourceManager); 
      if (this.typeDataChangedHandler != null)
        this.typeDataChangedHandler(this, typeData.NativeName);
    }

    #endregion Eventhandlers

    #region IParameterTypeData members

    public string NativeName
    {
      get { return parameterReader.AttributeName(); }
    }

    public string IEC61850Name
    {
      // Always empty; no IEC 61850 name is provided.
      get { return ""; }
    }

    public string Caption
    {
      get { return parameterReader.Caption(); }
    }

    public string Description
    {
      get { return parameterReader.Description(); }
    }

    public object DefaultValue
    {
      get 
      {
        // A default from the reader wins. Otherwise STRING yields an empty string, DATETIME yields
        // the fixed date formatted with the reader's Format, e.g. "yyyy-MM-dd" gives "1972-01-01",
        // and every other type yields null.
        object defaultValue = parameterReader.DefaultValue();
        if(defaultValue != null)
          return   defaultValue;
        
        switch (parameterReader.Type().ToUpper()) 
        { 
          case "STRING": 
            return ""; 
          
          case "DATETIME": 
            return defaultDate.ToString(parameterReader.Format());
          
          default: 
            return null; 
        } 
           
      }
    }

    public ParameterType Type
    {
      get
      {
        // The initial STRING never reaches the return unmatched, because type text that matches no
        // case, ignoring case, throws with that text in the message.
        ParameterType parameterType = ParameterType.STRING;
        
        switch (parameterReader.Type().ToUpper()) 
        { 
          case "NUMERICAL": 
            parameterType = ParameterType.NUMERICAL; 
            break; 
          
          case "STRING": 
            parameterType = ParameterType.STRING; 
            break; 
          
          case "SINGLECHOICE": 
            parameterType = ParameterType.SINGLECHOICE; 
            break; 
          
          case "MULTICHOICE":
            parameterType = ParameterType.MULTICHOICE; 
            break; 
          
          case "DATETIME": 
            parameterType = ParameterType.DATETIME; 
            break; 

          default: 
            throw new Exception("Unknown parameter type! [" + parameterReader.Type() + "]"); 
        }        
        
        return parameterType;
      }
    }

    public string Unit
    {
      get { return parameterReader.Unit(); }
    }

    public ParameterAccess[] Access
    {
      get
      {
        // The reader's Access table has three rows: column 0 is the access text, column 1 the
        // category and column 2 the enabled flag. The result is indexed by category: basic at 0,
        // advanced at 1, expert at 2.
        ParameterAccess[] parameterAccess = new ParameterAccess[3];
        ParameterCategory parameterCategory;
        IEDAccess access;
        bool enabled = false;
        ArrayList categories = new ArrayList();
        categories.Add(ParameterCategory.basic);
        categories.Add(ParameterCategory.advanced);
        categories.Add(ParameterCategory.expert);
        
        // This first pass removes each explicitly named category from the pool, so rows without a
        // usable category only receive categories no row claimed. Example: categories "EXPERT",
        // null, "x" leave a pool of basic and advanced. Rows 1 and 2 then take those two in sorted
        // order.
        for(int i=0;i<3;i++)
        {
          if(parameterReader.Access()[i, 1] !=null)
            switch(parameterReader.Access()[i, 1].ToUpper())
            {
              case "BASIC":
                categories.Remove(ParameterCategory.basic);
                break;
              case "ADVANCED":
                categories.Remove(ParameterCategory.advanced);   
                break;
              case "EXPERT":
                categories.Remove(ParameterCategory.expert);
                break;
            }
        }

        categories.Sort();

        for(int i=0;i<3;i++)
        {
          // A missing access text or one not recognised maps to NONE.
          if(parameterReader.Access()[i, 0] != null)
          {
            switch(parameterReader.Access()[i, 0].ToUpper())
            {
              case "WRITE":
                access = IEDAccess.WRITE;
                break;
              case "READ":
                access = IEDAccess.READ;
                break;
              case "READWRITE":
                access = IEDAccess.READWRITE;
                break;
              default:
                access = IEDAccess.NONE;
                break;
            }
          }
          else
            access = IEDAccess.NONE;

          if(parameterReader.Access()[i, 1] != null)
          {
            switch(parameterReader.Access()[i, 1].ToUpper())
            {
              case "BASIC":
                parameterCategory = ParameterCategory.basic;
                break;
              case "ADVANCED":
                parameterCategory = ParameterCategory.advanced;   
                break;
              case "EXPERT":
                parameterCategory = ParameterCategory.expert;
                break;
              default:
                // Takes the first free category after sorting and removes it, so later rows
                // without a category cannot reuse it.
                parameterCategory = (ParameterCategory) categories[0];
                categories.RemoveAt(0);
                categories.Sort();
                break;
            }
          }
          else
          {
            parameterCategory = (ParameterCategory) categories[0];
            categories.RemoveAt(0);
            categories.Sort();
          }

          // Only "FALSE", ignoring case, disables the row; a missing value or any other text means
          // enabled.
          if(parameterReader.Access()[i,2] != null)
          {
            switch(parameterReader.Access()[i,2].ToUpper())
            {
              case "TRUE":
                enabled = true;
                break;
              case "FALSE":
                enabled = false;
                break;
              default:
                enabled = true;
                break;
            }
          }
          else enabled = true;

          // If two rows name the same category, the later row overwrites the earlier slot and one
          // slot of the result stays null.
          switch(parameterCategory)
          {
            case ParameterCategory.basic:
              parameterAccess[0] = new ParameterAccess(parameterCategory, access, enabled);
              break;
            case ParameterCategory.advanced:
              parameterAccess[1] = new ParameterAccess(parameterCategory, access, enabled);
              break;
            case ParameterCategory.expert:
              parameterAccess[2] = new ParameterAccess(parameterCategory, access, enabled);
              break;
          }
        }
        return parameterAccess;
      }
    }

    public string Format
    {
      get { return parameterReader.Format(); }
    }

    public double MinimumValue
    {
      get { return parameterReader.MinValue(); }
    }

    public double MaximumValue
    {
      get { return parameterReader.MaxValue(); }
    }

    public PresentationFormat NativeReperesentation
    {
      get
      {
        // Comparison ignores case; a null or unknown Use value falls through to USER.
        if (string.Compare(parameterReader.Use(),"PRIMARY",true) == 0)
          return PresentationFormat.PRIMARY;
        else if (string.Compare(parameterReader.Use(),"SECONDARY",true) == 0)
          return PresentationFormat.SECONDARY;
        else if (string.Compare(parameterReader.Use(),"PERCENT",true) == 0)
          return PresentationFormat.PERCENT;
        else
          return PresentationFormat.USER;
      }
    }

    public string OnlineHelpReference
    {
      get { return parameterReader.OnlineHelpRef(); }
    }

    public double Step
    {
      get { return parameterReader.Step(); }
    }

    public bool PassWordProtected
    {
      // Always false; password protection is never reported.
      get{ return false; }
    }

    public ListElement[] ValueChoice
    {
      get
      {

        // Descriptions and Values are paired by index, and the array length comes from
        // Descriptions. Values must have at least as many entries, each parsable as a long, or the
        // getter throws.
        ListElement[] listElements = new ListElement[parameterReader.Descriptions().Count];
        for (int i = 0; i < parameterReader.Descriptions().Count; i++)
        {
          string s = parameterReader.Descriptions()[i].ToString();
          long l = long.Parse(parameterReader.Values()[i].ToString());
          listElements[i] = new ListElement(s,l);
        }
        return listElements;
      }
    }
    #endregion


    #region Additional functionality
    /// <summary>
    /// Used for additional functionality, above those in the interface definition
    /// </summary>
    public string OwnerSettingGroup
    {
      get { return parameterReader.OwnerSettingGroup();}
    }
    #endregion


    #region SPATool specific
    /// <summary>
    /// For FI, return the parameter saddress in the SPA database. (actually returns NativeName, since this is identical to SPABigDB access)
    /// </summary>
    public string SpaAddress
    {
      get { return this.NativeName; }
    }

	#region IParameterTypeData_v11 Members

		/// <summary>
		/// Explicit implementation, reachable only through an IParameterTypeData_v11 reference.
		/// </summary>
		ParameterFunction IParameterTypeData_v11.Category
		{
			get {return this.parameterReader.Category();}
		}

	#endregion

	#endregion

    /// <summary>
    /// Walks up from the given node, including the node itself, to the first OBJIED or IEDCOMPONENT
    /// node. Returns null if the walk runs past the root, reaches an ATRIUMFOLDER, or any step
    /// throws.
    /// </summary>
    private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
    {
      IPCMNavigatorStructureObject parentNso = selectedNso;
      try
      {
        while(parentNso.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.OBJIED &&
          parentNso.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.IEDCOMPONENT)
        {
          parentNso = parentNso.GetParent();
          if (parentNso == null||parentNso.Dso.DataStructureObjectType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.ATRIUMFOLDER)
          {
            parentNso = null;
            break;
          }
        }
      }
      catch
      {
        parentNso = null;
      }
      return parentNso;
    }

    private IEditedParameter GetDependencyEditedParameter(IPCMNavigatorStructureObject funcNso, string paramName)
    {                
      IEditedParameter editedParameter=null;
      // At a protection function node the server is asked directly, and a failed lookup yields
      // null without searching that node's children. Other nodes are searched depth-first, and the
      // first match found is returned.
      if(funcNso.Dso.DataStructureObjectType == 
        DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.OBJPROTECTIONFUNCTION)
      {
        try
        {
          editedParameter =  this.iParameterDataServer.GetEditedParameter(funcNso, paramName);
          return editedParameter;     
        }
        catch
        {
        }
      }
      else
      {
        foreach(IPCMNavigatorStructureObject childNso in funcNso.GetAllNodesOnObject())
        {
          editedParameter = GetDependencyEditedParameter(childNso, paramName);
          if(editedParameter != null) return editedParameter;
        }   
      }
      return null;
    }

    /// <summary>
    /// Unlike the edited variant, this checks the children of funcNso for protection functions and
    /// recurses into the other children. A protection function at funcNso itself is never asked.
    /// </summary>
    private IParameter GetDependencyParameter(IPCMNavigatorStructureObject funcNso, string paramName)
    {
      IParameter parameter = null;
      // Depth-first over children, returning the first match. A protection-function child whose
      // lookup throws is skipped, and its own children are not searched.
      foreach(IPCMNavigatorStructureObject childNso in funcNso.GetAllNodesOnObject())
      {    
        if(childNso.Dso.DataStructureObjectType == 
          DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.OBJPROTECTIONFUNCTION)
        {
          try
          {
            parameter = this.iParameterDataServer.GetParameter(childNso, paramName);
            return parameter;                
          }
          catch
          {
          }
        }
        else
        {
          parameter = GetDependencyParameter(childNso, paramName);
          if(parameter != null) return parameter;
        }
      }
      return null;
    }
  }
}
