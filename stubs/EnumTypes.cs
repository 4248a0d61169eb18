// Stand-in for the host program's data enums, which cannot be had here. PST's three files name
// the same places of the host's tree differently, so each such pair shares one value.
namespace DRAVEVIO.PCM.Data.EnumTypes
{
  /// <summary>
  /// The kind of a data object in the host's tree.
  /// </summary>
  public enum DataStructureObjectType
  {
    GLOBALROOT,
    Root = GLOBALROOT,
    IED,
    OBJIED = IED,
    DeviceInstance = IED,
    FUNCTION,
    OBJPROTECTIONFUNCTION = FUNCTION,
    IEDCOMPONENT,
    RemoteDeviceRTU,
    COMMSUBNETEXT,
    ATRIUMFOLDER
  }

  /// <summary>
  /// The views (structures) of the host's navigator.
  /// </summary>
  public enum DataStructureType
  {
    Configuration,
    Monitoring
  }
}
