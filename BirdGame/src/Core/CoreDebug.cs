/*
 * Most settings are booleans tagged with a DebugValue key such as "pupil" or "logvoice".
 * IsConsoleOpen and SubjectPhoto carry no key, and SubjectPhoto holds a Photograph rather than a
 * flag.
 */
using WelteVikGodot.Core;
using BirdGameData.Serialization;

namespace BirdGame.Core
{
	/// <summary>
	/// Contains all debug values meant for controlling the game itself.
	/// </summary>
	public class CoreDebug : WelteVikDebugger
	{
		[DebugValue("pupil")]
		public bool IsPupilEnabled { get; set; }

		public bool IsConsoleOpen { get; set; }

		[DebugValue("showconnection")]
		public bool ShowConnection { get; set; }

		[DebugValue("logtransmitvolume")]
		public bool LogTransmitVolume { get; set; }

		[DebugValue("loguinavigation")]
		public bool LogUiNavigation { get; set; }

		[DebugValue("logphotorating")]
		public bool LogPhotoRating { get; set; }

		[DebugValue("showpolaroiddetails")]
		public bool ShowPolaroidDetails { get; set; }

		[DebugValue("gceveryframe")]
		public bool GarbageCollectorEveryFrame { get; set; }

		public Photograph SubjectPhoto { get; set; }

		[DebugValue("logvoice")]
		public bool LogVoice { get; set; }
	}
}
