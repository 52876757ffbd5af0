using UnityEngine;

/// <summary>
/// What the device tells about itself.
/// </summary>
public class Settings{

	public static float DPI{ get{ return Screen.dpi; } }

	public static string Language{ get{ return Application.systemLanguage.ToString(); } }

	public static string DeviceID{ get{ return SystemInfo.deviceUniqueIdentifier; } }

}
