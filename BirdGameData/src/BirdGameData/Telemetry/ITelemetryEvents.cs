/*
 * Declares four contracts that a telemetry event can implement to report the birds, equipment
 * upgrades, cosmetics or items it concerns, each returned as a sequence of values.
 */
using System.Collections.Generic;

using WelteVik.Generated;

using BirdGameData.Serialization;

namespace BirdGameData.Telemetry;

public interface ITelemetryEventInvolvingBirds
{
    IEnumerable<BirdSpeciesEnum> GetInvolvedBirds();
}

public interface ITelemetryEventInvolvingUpgrade
{
    IEnumerable<EquipmentUpgradeEnum> GetInvolvedUpgrades();
}

public interface ITelemetryEventInvolvingCosmetic
{
    IEnumerable<AnyConfigEnum> GetInvolvedCosmetics();
}

public interface ITelemetryEventInvolvingItem
{
    IEnumerable<ItemId> GetInvolvedItems();
}
