/*
 * Checks that starting the plugin logs the ready line and no failure lines, then registers the
 * added guns in table order at table prices, the first one free, and registers only the characters
 * whose converted models are in the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using ResidentEvil.API;
using UnityEngine;
using Xunit;

namespace RE5Arsenal.Tests;

public class PluginTests
{
    // Chris's converted files are in the cache (CastTests.Lay); no other member's are.
    public PluginTests() => Start.Plugin();

    [Fact]
    public void StartingThePluginRegistersTheGunsAndTheCharactersWhoseModelsExist()
    {
        Assert.Contains("29 RE5 guns ready in RE4Gameplay 0.35.1 (weapons 17-45).", Start.Log);
        Assert.DoesNotContain(Start.Log, l => Regex.IsMatch(l, "^RE5 .* failed"));

        // Tables.Ours keeps only the plugin's own ids, so stock weapons drop out and the order
        // compared below is registration order.
        var guns = GameApi.Weapons.Where(w => Tables.Ours(w.Id)).ToArray();
        Assert.Equal(Enumerable.Range(0, Guns.All.Length).Select(Tables.WeaponId), guns.Select(w => w.Id));
        Assert.Equal(Enumerable.Range(0, Guns.All.Length).Select(Tables.Cost), guns.Select(w => w.Item.PurchasePrice));
        Assert.Equal(0, guns[0].Item.PurchasePrice);
        Assert.Equal(["Chris"], GameApi.Characters.Where(c => Tables.Ours(c.Id)).Select(c => c.Name));
    }
}
