/*
 * Runs the decision loop for one bird, choosing which hangout to join, when to leave it, and when
 * to migrate away. Start joins a random hangout in the world, or migrates, and then subscribes to
 * the bird's GainedHangout and LostHangout events, which keep the nearby-hangout list current.
 * OnDestroy removes those subscriptions. Update, while the bird can think, counts down the tweet,
 * linger and migration timers. Bad smell, stress and expired timers then pick a move to a nearby
 * hangout, a move to a random hangout anywhere, or migration. Joining and migrating both call
 * HostOnBirdLeave on the previous hangout first.
 */
using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BirdGame.BirdAi;

/// <summary>
/// This only executes on the server-side; client-side has no access to this.
/// </summary>
public class BirdBrainHost
{
    private Bird _bird;
    private int _birdId;
    private WorldState _state;
    private Hangout? _currentHangout;
    /// <summary>
    /// Counts down toward leaving the current hangout. It drains at the stress factor's rate rather
    /// than in real time.
    /// </summary>
    private float _lingerTime;
    /// <summary>
    /// Counts down in real time, unaffected by stress. When it drops below zero the bird migrates
    /// regardless of its hangout.
    /// </summary>
    private float _migrationLifetime;
    /// <summary>
    /// Maintained only by the GainedHangout and LostHangout handlers. Candidates are taken from a
    /// filtered copy of it.
    /// </summary>
    private List<Hangout> _nearbyHangouts = [];
    private bool _hasThoughtSinceEnteringHangout = false;
    /// <summary>
    /// Incremented on each thinking step that finds the current hangout's smell below zero. The
    /// third such step makes the bird migrate.
    /// </summary>
    private int _numberOfTimesStunkOut;
    private float _tweetCooldown = 0;
    private bool ShouldLog => _state.Debug.LogBirdServer;

    public BirdGameData.Core.BirdSpecies Species => _bird.Resource;

    public BirdBrainHost(WorldState state, Bird bird, int birdId)
    {
        _state = state;
        _bird = bird;
        _birdId = birdId;

        // _currentHangout is still null here, so this is the unscaled species linger time with no
        // perch multiplier.
        _lingerTime = CalculateLingerDuration();
        _migrationLifetime = Species.StatMigrationTime.Calculate(Global.CleanRandom);
        _tweetCooldown = Species.StatTweetWaitTime.Calculate(Global.CleanRandom);

        if (bird.IsShiny)
        {
            // Shiny birds stay 50% longer before migrating; for example, a rolled 100 seconds
            // becomes 150.
            _migrationLifetime *= 1.5f;
        }
    }

    private void AddKnownHangout(Hangout hangout)
    {
        _nearbyHangouts.Add(hangout);

        // If we see a better hangout than our current one; cut-off our lingering time sooner.
        if (_currentHangout != null)
        {
            if (hangout.Smell > _currentHangout.Smell)
            {
                // The cut is half of a freshly rolled linger duration, so it varies from call to
                // call. For example, if the roll is 20, the remaining linger drops by 10. Each
                // better-smelling hangout that appears cuts it again.
                var amountToCutOff = CalculateLingerDuration() / 2f;
                _lingerTime -= amountToCutOff;
            }
        }
    }

    private void RemoveKnownHangout(Hangout hangout)
    {
        _nearbyHangouts.Remove(hangout);
    }

    public void Start()
    {
        TryJoinRandomHangoutInWorldOrMigrate(false);
        // Subscription happens after the initial join or migration, so that first choice never
        // sees nearby-hangout events.
        _bird.GainedHangout += AddKnownHangout;
        _bird.LostHangout += RemoveKnownHangout;
    }

    private void TryJoinRandomHangoutInWorldOrMigrate(bool allowWildcards)
    {
        // Search any cozy zone or perch that's in the world.
        var initialHangout = _state.BirdAiClient.GetRandomHangoutForSpeciesSlow(Species, _state, allowWildcards: allowWildcards);
        if (initialHangout != null)
        {
            JoinHangout(initialHangout);
        }
        else
        {
            Migrate();
            LocalClient.Error($"{this} Couldn't ANY valid hangout, just gonna migrate (we need {string.Join(", ", Species.SupportedPerchPoints.Where(a => a != PerchPointTypeEnum.MigrationExit))} perch points at biome: {string.Join(", ", Species.PreferredBiomes.Select(a => a.ReadOrDefault().BiomeNameLocalized.TranslatedWithFallbackLocale()))})");
        }
    }

    public void OnDestroy()
    {
        _currentHangout?.HostOnBirdLeave(this);
        _bird.GainedHangout -= AddKnownHangout;
        _bird.LostHangout -= RemoveKnownHangout;
    }

    public void JoinHangout(Hangout hangout)
    {
        _hasThoughtSinceEnteringHangout = false;
        // The previous hangout is released before the new one is joined. If the same hangout is
        // passed again, the bird leaves it and then rejoins.
        _currentHangout?.HostOnBirdLeave(this);

        if (ShouldLog)
        {
            LocalClient.Print($"[color=gray]{this} is joining hangout {hangout}[/color]");
        }

        hangout.HostJoin(_state, _birdId);

        _currentHangout = hangout;
        _currentHangout.OnBirdJoin(this);
        // This is recomputed after _currentHangout is assigned so the new hangout's
        // perch-preference multiplier applies.
        _lingerTime = CalculateLingerDuration();
    }

    public override string ToString()
    {
        return $"{(_bird.IsValid() && _bird.IsShiny ? "Shiny " : string.Empty)}{Species.BirdNameLocalized.TranslatedWithFallbackLocale()} {_birdId}";
    }

    public void Update(float dt)
    {
        if (_bird.IsAbleToThink == false)
        {
            return;
        }

        UpdateThinking(dt);
    }

    private void UpdateThinking(float dt)
    {
        if (!_hasThoughtSinceEnteringHangout)
        {
            _hasThoughtSinceEnteringHangout = true;
        }

        _tweetCooldown -= dt;
        // Once the cooldown passes zero the bird tweets and a new wait time is rolled, so tweets
        // keep coming independently of hangout changes.
        if (_tweetCooldown < 0f)
        {
            Tweet();
            _tweetCooldown = Species.StatTweetWaitTime.Calculate(Global.CleanRandom);
        }

        // A missing or no-longer-valid hangout skips all timers and sends the bird looking for a
        // new one.
        if (_currentHangout == null || _state.BirdAiClient.IsHangoutValid(_currentHangout) == false)
        {
            if (ShouldLog)
            {
                LocalClient.Print($"{this} does not have a hangout, trying to find one.");
            }

            TryJoinNearbyHangoutOrMigrate();
            return;
        }

        if (_currentHangout.Smell < 0f)
        {
            // Every branch below returns early, so on stink-out steps neither the linger nor the
            // migration timer decreases.
            _numberOfTimesStunkOut++;

            if (_numberOfTimesStunkOut >= 3)
            {
                if (ShouldLog)
                {
                    LocalClient.Print($"{this} got stunk out too many times consecutively, migrating");
                }

                Migrate();
            }
            // If we got stunk out; try to escape to the next zone that smells better.
            else
            {
                // Extremely severe stunking will cause birds to migrate out of the area instead.
                if (_currentHangout.Smell < -2f)
                {
                    if (ShouldLog)
                    {
                        LocalClient.Print($"{this} got so stunk out that it's going far away");
                    }

                    TryJoinRandomHangoutInWorldOrMigrate(false);
                }
                else
                {
                    if (ShouldLog)
                    {
                        LocalClient.Print($"{this} got stunk out of its perch point.");
                    }

                    TryJoinNearbyHangoutOrMigrate();
                }
            }

            return;
        }

        var stressFactor = CalculateStressFactor();
        // A stress factor of 2 drains linger time twice as fast; 0.6 stretches it.
        _lingerTime -= dt * stressFactor;
        _migrationLifetime -= dt;

        if (_migrationLifetime < 0)
        {
            Migrate();
            return;
        }

        if (_lingerTime < 0)
        {
            // With under five seconds of migration time left, the bird migrates instead of moving
            // to another hangout.
            if (_migrationLifetime < 5f)
            {
                Migrate();
                return;
            }

            // Stressed birds (factor above 1) search the whole world; calm ones look only nearby.
            if (stressFactor > 1f)
            {
                TryJoinRandomHangoutInWorldOrMigrate(false);
            }
            else
            {
                TryJoinNearbyHangoutOrMigrate();
            }
            return;
        }
    }

    private float CalculateStressFactor()
    {
        if (_currentHangout == null)
        {
            return 0f;
        }

        // Worked example with preferred group size 3: three same-species occupants and one other
        // species give (1 + 2) / (1 + 4) = 0.6. Five same-species occupants and no others give (1
        // + 2) / 1 = 3.
        var baseStress = 1f;
        var groupFactor = 1f;

        // Diversity exposure (other species present).
        baseStress += _currentHangout.CountOccupantsOfOtherSpecies(Species) * 2f;

        // Group size comfort.
        var sameSpecies = _currentHangout.CountOccupantsOfSameSpecies(Species);

        if (sameSpecies == Species.StatPreferredGroupSize)
        {
            groupFactor += 4f; // Perfect group = calm.
        }
        else if (sameSpecies > Species.StatPreferredGroupSize)
        {
            var over = sameSpecies - Species.StatPreferredGroupSize;
            baseStress += over; // Overcrowding increases stress.
        }

        return baseStress / groupFactor;
    }

    /// <summary>
    /// Test if any nearby hangouts are valid, if they are then move into that hangout and reset the timer.
    /// If not then migrate away.
    /// </summary>
    public void TryJoinNearbyHangoutOrMigrate()
    {
        var hangout = CalculateNextHangout();
        if (hangout != null)
        {
            JoinHangout(hangout);
        }
        else
        {
            TryJoinRandomHangoutInWorldOrMigrate(false);
        }
    }

    /// <summary>
    /// Candidates go through a fixed order. Seed hangouts win outright. Otherwise the list is
    /// narrowed to a rolled preferred perch type if any hangout matches. Then the best-smelling
    /// hangout wins if its smell is positive, then the farthest hangout with a 10% chance, then one
    /// with a few same-species birds, and finally a random one. It returns null only when no
    /// candidate survives the filtering.
    /// </summary>
    public Hangout? CalculateNextHangout()
    {
        var currentHangouts = GetNearbyHangoutsCopy();

        if (currentHangouts.Count == 0)
        {
            if (ShouldLog)
            {
                LocalClient.Print($"{this} [color=red]has no available hangouts. ({_nearbyHangouts.Count} hangouts nearby, none valid)[/color] + {_bird.GlobalPosition.ToCommaSeparatedString()}");
            }

            return null;
        }

        {
            var validSeedHangouts = currentHangouts
            .Where(a => a.PerchDescriptor.Type == PerchPointDescriptorType.Seed)
            .ToList();

            if (validSeedHangouts.Count > 0)
            {
                if (ShouldLog)
                {
                    LocalClient.Print($"{this} found compatible seeds nearby, ignoring all other hangouts");
                }

                return GetRandomHangoutFromList(validSeedHangouts);
            }
        }
        // Restricting the roll to the perch types actually present lets the roll land on a type
        // that some candidate offers.
        var pointTypes = currentHangouts.Select(a => (PerchPointTypeEnum)a.PerchDescriptor.SecretId).Distinct().ToHashSet();
        var preferredPerchPoint = RollPreferredPerchPoint(pointTypes);
        // If the roll yields _Invalid or no hangout matches, the else branch below keeps the full
        // candidate list.
        var preferredHangouts = currentHangouts.Where(a => a.PerchDescriptor.GetPerchPointTypeIfApplicable() == preferredPerchPoint).ToList();

        if (preferredHangouts.Count > 0)
        {
            currentHangouts = preferredHangouts;
            if (ShouldLog)
            {
                LocalClient.Print($"{this} found hangout of preference: [color={Hashing.HashStringToColor(preferredPerchPoint.ToString())}]{preferredPerchPoint}[/color]");
            }
        }
        else
        {
            if (ShouldLog)
            {
                LocalClient.Print($"{this} wanted a hangout of type [color={Hashing.HashStringToColor(preferredPerchPoint.ToString())}]{preferredPerchPoint}[/color] but couldn't find one, [color=cyan]picking any perch point instead[/color]");
            }
        }

        var bestHangout = GetBestSmellingHangout(currentHangouts);
        if (bestHangout != null)
        {
            if (ShouldLog)
            {
                LocalClient.Print($"{this} is choosing the [color=lime]best smelling hangout[/color] {bestHangout}");
            }
            return bestHangout;
        }

        if (Global.CleanRandom.NextFloat() < 0.1f)
        {
            var farthestHangout = GetFurthestHangout(currentHangouts);
            if (ShouldLog)
            {
                LocalClient.Print($"{this} is choosing the [color=orange]farthest nearby hangout[/color] {farthestHangout}.");
            }
            return farthestHangout;
        }

        var peerHangout = GetHangoutWithFriends(currentHangouts);
        if (peerHangout != null)
        {
            if (ShouldLog)
            {
                LocalClient.Print($"{this} is choosing to go to {peerHangout} [color=pink]because it has friends there.[/color]");
            }
            return peerHangout;
        }

        if (ShouldLog)
        {
            LocalClient.Print($"{this} is [color=yellow]choosing random hangout from detected hangouts[/color]");
        }
        return GetRandomHangoutFromList(currentHangouts);
    }

    private PerchPointTypeEnum RollPreferredPerchPoint(HashSet<PerchPointTypeEnum> availablePerchTypes)
    {
        var available = Species.PerchPointWeightedPreference.Where(a => availablePerchTypes.Contains(a.PerchPointType)).ToList();

        if (available.Count == 0)
        {
            if (ShouldLog)
            {
                LocalClient.Print($"{_bird} [color=red]did not find any of its preferred perches[/color] at {_bird.GlobalPosition.ToCommaSeparatedString()}");
            }

            return PerchPointTypeEnum._Invalid;
        }

        // Weighted roulette: with weights 1 and 3 the total is 4, so a roll of 2.5 lands in [1, 4]
        // and picks the second type. The bounds are inclusive, so a roll of exactly 1 picks the
        // first.
        var roll = Global.CleanRandom.NextFloat(0f, available.Sum(a => a.Weight));
        var threshold = 0f;

        foreach (var pair in available)
        {
            var lo = threshold;
            var hi = threshold + pair.Weight;

            if (roll >= lo && roll <= hi)
            {
                return pair.PerchPointType;
            }

            threshold = hi;
        }

        // Reached only if no bucket contains the roll.
        LocalClient.Error($"{_bird} could not roll a preferred perch point type");
        return PerchPointTypeEnum._Invalid;
    }

    private Hangout? GetHangoutWithFriends(List<Hangout> availableHangouts)
    {
        List<Hangout> hangoutWithSameSpecies = new();

        foreach (var hangout in availableHangouts)
        {
            var occupantsOfSameSpecies = hangout.CountOccupantsOfSameSpecies(Species);
            // A hangout counts as having friends only when it is partly filled by the same
            // species; with a preferred group size of 3, one or two occupants qualify.
            if (occupantsOfSameSpecies > 0 && occupantsOfSameSpecies < Species.StatPreferredGroupSize)
            {
                hangoutWithSameSpecies.Add(hangout);
            }
        }

        if (hangoutWithSameSpecies.Count > 0)
        {
            return GetRandomHangoutFromList(hangoutWithSameSpecies);
        }

        return null;
    }

    private Hangout? GetFurthestHangout(List<Hangout> availableHangouts)
    {
        // This sorts the caller's list in place, nearest first, so the last element is the
        // farthest; an empty list gives null.
        SortHangoutsByDistance(availableHangouts);
        return availableHangouts.LastOrDefault();
    }

    private Hangout? GetBestSmellingHangout(List<Hangout> availableHangouts)
    {
        // MaxBy returns null for an empty list. Smell must also be strictly positive, so an
        // all-zero list yields null as well.
        var best = availableHangouts.MaxBy(a => a.Smell);

        if (best != null && best.Smell > 0f)
        {
            return best;
        }

        return null;
    }

    private float CalculateLingerDuration()
    {
        var maxAvailableLingerTime = Species.StatLingerTime.Calculate(Global.CleanRandom);

        if (_currentHangout != null)
        {
            var pointType = _currentHangout.PerchDescriptor.GetPerchPointTypeIfApplicable();
            if (pointType != PerchPointTypeEnum._Invalid)
            {
                // The rolled time is scaled by the species' preference for this perch type; for
                // example, a roll of 30 with a multiplier of 0.5 gives 15.
                var multiplier = Species.NormalizedPerchPreference(pointType);
                return maxAvailableLingerTime * multiplier;
            }
        }

        return maxAvailableLingerTime;
    }

    private Hangout? GetRandomHangoutFromList(IList<Hangout> hangouts)
    {
        return Global.CleanRandom.GetRandomElementOrDefault(hangouts);
    }

    private void SortHangoutsByDistance(List<Hangout> sortedHangouts)
    {
        sortedHangouts.Sort((a, b) =>
        {
            var aDist = a.CanonicalPosition - _bird.GlobalPosition;
            var bDist = b.CanonicalPosition - _bird.GlobalPosition;
            return aDist.LengthSquared().CompareTo(bDist.LengthSquared());
        });
    }

    private List<Hangout> GetNearbyHangoutsCopy()
    {
        // Working on a copy leaves _nearbyHangouts untouched while the current, negatively
        // smelling and full hangouts are dropped from the candidates.
        var availableHangouts = _nearbyHangouts.ToList();
        if (_currentHangout != null)
        {
            // Always ignore our current hangout.
            availableHangouts.Remove(_currentHangout);
        }

        availableHangouts.RemoveAll(a => a.Smell < 0f || a.IsFull(_state));

        return availableHangouts;
    }

    private void Tweet()
    {
        _state.HostTweetBird(_birdId, 0f);
    }

    // Go away and never return.
    private void Migrate()
    {
        // Clearing _currentHangout means that if the bird thinks again, it goes down the
        // no-hangout search path.
        _currentHangout?.HostOnBirdLeave(this);
        _currentHangout = null;
        _state.HostMigrateBird(_birdId);
    }
}
