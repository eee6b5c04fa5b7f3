/*
 * Checks the shop: the gun page offers every added gun but the free first one, the terminal's re5
 * command prints the weapons page, and a Proximity Bomb refill sells one bomb at a time at 4000,
 * refused at the carry limit or when pesetas fall short.
 */
using System;
using System.Linq;
using RE4Company;
using TMPro;
using UnityEngine;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The Merchant and the terminal without Wesley's Moons</summary>
public class ShopTests
{
    public ShopTests() => Start.Plugin();

    [Fact]
    public void TheGunPageOffersEveryRe5Gun()
    {
        // The added guns sit at the end of WeaponSpec.All, so the first of them is at the total
        // less their count.
        int first = WeaponSpec.All.Length - Guns.All.Length;

        var page = new NativeMenus { ShopPage = 0 }.Offers(new Loadout()).Cast<ShopOffer>().Select(o => o.Index).Where(w => w >= first);

        Assert.Equal(Enumerable.Range(first + 1, Guns.All.Length - 1), page);   // all but the free M92F, the first
    }

    [Fact]
    public void Re5AtTheTerminalSaysWesleysMoonsIsNotInstalled()
    {
        var terminal = new GameObject("terminal").AddComponent<Terminal>();
        terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();

        // Only the exact word re5 is taken as a command; re 5 returns null.
        Assert.Null(terminal.Type("re 5"));
        Assert.True(terminal.Type("re5").clearPreviousText);

        Assert.StartsWith("RE5 GAMEPLAY: WEAPONS\n\n", terminal.screenText.text);
        Assert.EndsWith("\n\nWesley's Moons is not installed: every RE5 gun is on sale.\n\n", terminal.screenText.text);
    }

    [Fact]
    public void TheMerchantSellsOneMoreProximityBombAtATime()
    {
        int bomb = Array.FindIndex(WeaponSpec.All, w => w.Name == "Proximity Bomb");
        var session = Session.Start();
        // Client 3 starts with 12000 pesetas and 4 bombs loaded; one refill makes 5 of 5 for 4000,
        // a second is refused, and 8000 is left.
        var buyer = session.Players[3] = new Loadout { Pesetas = 12_000 };
        buyer.Add("Proximity Bomb", 1);
        buyer.Loaded[bomb] = 4;
        string Refill()
        {
            session.Process(3, new Packet { Op = "refill", Client = 3, Index = bomb });
            return session.Sent.Last().Packet.Text;
        }

        var offer = new NativeMenus { ShopPage = 2 }.Offers(buyer).Cast<ShopOffer>().Single(o => o.Index == bomb);
        Assert.Equal((" +1 bomb", 4000), (offer.Suffix, offer.Price));
        Assert.Equal("Bought a Proximity Bomb (5 of 5)", Refill());
        Assert.Equal("You already carry the most Proximity Bombs", Refill());
        Assert.Equal(8000, buyer.Pesetas);
        buyer.Loaded[bomb] = 4;
        // One peseta short of the price is refused and leaves the load at 4.
        buyer.Pesetas = 3999;
        Assert.Equal("Not enough pesetas", Refill());
        Assert.Equal(4, buyer.Loaded[bomb]);
    }
}
