// Stand-in for the game's enemies (Lethal Company's EnemyAI and EnemyType), with the members this
// mod reads and the game's plain damage calls (HitEnemy, KillEnemy, SetEnemyStunned) for whoever
// deals the blows. An enemy's NetworkObjectId comes from its NetworkBehaviour.
using GameNetcodeStuff;
using UnityEngine;

/// <summary>One kind of enemy: its name.</summary>
public class EnemyType : ScriptableObject
{
    public string enemyName = "";
    public bool canDie = true;
}

public class EnemyAI : Unity.Netcode.NetworkBehaviour
{
    public EnemyType enemyType;
    public bool isEnemyDead;
    public int enemyHP = 3;
    /// <summary>Seconds of stun left, as a fraction the game counts down.</summary>
    public float stunNormalizedTimer;
    public PlayerControllerB stunnedByPlayer;

    /// <summary>How many hits this enemy has taken.</summary>
    public int hitsTaken;

    /// <summary>A blow: takes force off enemyHP, and the enemy dies at 0 when its kind can die.</summary>
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (isEnemyDead) return;
        hitsTaken++;
        enemyHP -= force;
        if (enemyHP <= 0 && (enemyType == null || enemyType.canDie)) KillEnemy();
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        if (destroy) Object.Destroy(gameObject);
    }

    /// <summary>Each frame the stun runs down.</summary>
    public virtual void Update()
    {
        if (stunNormalizedTimer > 0f) stunNormalizedTimer = Mathf.Max(0f, stunNormalizedTimer - Time.deltaTime);
    }

    public void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f, PlayerControllerB setStunnedByPlayer = null)
    {
        if (isEnemyDead) return;
        stunNormalizedTimer = setToStunned ? setToStunTime : 0f;
        stunnedByPlayer = setToStunned ? setStunnedByPlayer : null;
    }
}
