/*
 * Telemetry event auto_locale_chosen holding the picked locale, which stays None unless set at
 * creation.
 */
namespace BirdGameData.Telemetry;

using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;
using WelteVik.Generated;

[SerializedTypeId("auto_locale_chosen")]
public class TelemetryEventAutoLocaleChosen : TelemetryEvent
{
	public LocaleEnum ChosenLocale { get; init; } = LocaleEnum.None;
}
