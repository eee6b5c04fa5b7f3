// Stand-in for the game's items and its charging station (Lethal Company's Item, GrabbableObject,
// Battery, InteractTrigger and ItemCharger), with only the members this mod uses and those the
// station's plain charging needs. ItemCharger keeps the game's behaviour in a plain form: Update
// keeps the station usable while the local player holds a battery item, ChargeItem fills that
// item's battery, and the effect RPC plays the zap and records who charged.
using System;
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

/// <summary>One kind of item: its name and sounds.</summary>
public class Item : ScriptableObject
{
    public string itemName = "";
    public int itemId;
    public bool requiresBattery;
    public AudioClip grabSFX;
    public AudioClip dropSFX;
}

/// <summary>An item's battery charge, from 0 to 1.</summary>
[Serializable]
public class Battery
{
    public bool empty;
    public float charge;

    public Battery(bool isEmpty, float newCharge)
    {
        empty = isEmpty;
        charge = newCharge;
    }
}

/// <summary>An item lying in the world or held by a player.</summary>
public class GrabbableObject : Unity.Netcode.NetworkBehaviour
{
    public Item itemProperties;
    public Battery insertedBattery;
    public PlayerControllerB playerHeldBy;
    public bool isHeld;

    /// <summary>Tells everyone the battery's charge in percent; here it only sets it.</summary>
    public void SyncBatteryServerRpc(int charge)
    {
        var fraction = Mathf.Clamp01(charge / 100f);
        insertedBattery = new Battery(fraction <= 0f, fraction);
    }
}

/// <summary>The trigger a player uses to interact with something (a button, a station).</summary>
public class InteractTrigger : MonoBehaviour
{
    public string hoverTip = "";
    public string disabledHoverTip = "";
    public bool interactable = true;
}

/// <summary>The ship's charging station.</summary>
public class ItemCharger : Unity.Netcode.NetworkBehaviour
{
    public InteractTrigger triggerScript;
    public AudioSource zapAudio;
    public Animator chargeStationAnimator;

    /// <summary>Who asked for the last charge effect (a player's playerClientId), -1 before any.</summary>
    public int lastChargedBy = -1;
    /// <summary>How many charge effects have played.</summary>
    public int chargeEffects;

    float updateInterval;

    // The game checks once a second whether the local player holds an item the station can charge.
    void Update()
    {
        if (updateInterval > 1f)
        {
            updateInterval = 0f;
            var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (player != null && triggerScript != null)
            {
                var held = player.currentlyHeldObjectServer;
                triggerScript.interactable = held != null && held.itemProperties != null && held.itemProperties.requiresBattery;
                return;
            }
        }
        updateInterval += Time.deltaTime;
    }

    /// <summary>Charges the local player's held battery item, then plays the zap for everyone.</summary>
    public void ChargeItem()
    {
        var player = GameNetworkManager.Instance?.localPlayerController;
        var held = player?.currentlyHeldObjectServer;
        if (held != null && held.itemProperties != null && held.itemProperties.requiresBattery && held.insertedBattery != null)
        {
            held.insertedBattery = new Battery(false, 1f);
            held.SyncBatteryServerRpc(100);
        }
        if (player != null) PlayChargeItemEffectServerRpc((int)player.playerClientId);
    }

    /// <summary>Asks every client to show the charge; here it shows it at once.</summary>
    public void PlayChargeItemEffectServerRpc(int playerChargingItem)
    {
        lastChargedBy = playerChargingItem;
        chargeEffects++;
        if (zapAudio != null) zapAudio.Play();
        if (chargeStationAnimator != null) chargeStationAnimator.SetTrigger("zap");
    }
}
