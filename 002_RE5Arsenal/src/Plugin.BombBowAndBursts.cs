/*
 * Draws and poses several weapon extras through Harmony postfixes and per-frame calls: a landing
 * ring and marker for the Proximity Bomb, the bomb's two-handed hold, a Longbow string and arrow
 * that follow the drawing hand, retimed burst-fire animation, gun kick, and loaded partner voice
 * calls. The patch setup methods (BowPatches, BurstPatches, CallPatches) fill the static index
 * fields and tables (longbow, bursts, kicks) that the postfixes later read. NoKick writes an
 * encoded ShotAt that Kick later decodes. Each feature has its own broken flag or table that an
 * exception sets or clears, so a failing feature stays off after one warning.
 */
using System;using System.Collections.Generic;using System.IO;using System.Linq;using System.Reflection;using BepInEx;using GameNetcodeStuff;using HarmonyLib;using RE4Company;using Unity.Netcode;using UnityEngine;using Object = UnityEngine.Object;
namespace RE5Arsenal{public sealed partial class Plugin:BaseUnityPlugin{
/// <summary>
/// Both rings are hidden unless the local player is aiming the armed bomb and is not climbing or
/// acting, and they are built lazily on first use. The aim point is the first world hit along the
/// camera ray within 150 units, or the point 150 units ahead. The ExplorationAim.Target method is
/// looked up by reflection once, with SameAim as the fallback, and may adjust that point. The
/// landing comes from BombSpot along the direction from the combat origin, or along the player's
/// facing when that direction is near zero. Any exception destroys both rings and sets ringBroken,
/// so they are never tried again.
/// </summary>
static void BlastRing(Controller controller){if(bomb<0||ringBroken)return;try{var player=Controller.Player;var working=controller!=null&&player!=null&&controller.Ready&&controller.Armed&&controller.Aiming&&!controller.InputOverlay&&controller.State.Weapon==bomb&&player.gameplayCamera!=null&&!player.isClimbingLadder&&!Presentation.Get(player.actualClientId).Acting;if(!working){if(blastRing!=null)blastRing.enabled=false;if(bombMark!=null)bombMark.enabled=false;return;}if(blastRing==null)blastRing=Ring("RE5 Proximity Bomb blast",RingWidth);if(bombMark==null)bombMark=Ring("RE5 Proximity Bomb spot",.03f);var mount=player.gameplayCamera.transform;var spot=mount.position+mount.forward*150f;RaycastHit hit;if(Physics.Raycast(mount.position,mount.forward,out hit,150f,Controller.WorldMask,QueryTriggerInteraction.Ignore))spot=hit.point;if(exploreAim==null)exploreAim=typeof(WeaponSpec).Assembly.GetType("RE4Company.ExplorationAim")?.GetMethod("Target")??typeof(Plugin).GetMethod("SameAim",BindingFlags.NonPublic|BindingFlags.Static);spot=(Vector3)exploreAim.Invoke(null,new object[]{player.gameplayCamera,spot});var origin=Controller.CombatOrigin(player);var fired=spot-origin;if(fired.sqrMagnitude<1e-4f)fired=player.transform.forward;var landing=BombSpot(origin,fired.normalized);var radius=controller.State.BlastRadius(bomb);Lay(blastRing,landing,radius);Lay(bombMark,landing,.2f);blastRing.enabled=bombMark.enabled=true;}catch(Exception e){if(blastRing!=null)Object.Destroy(blastRing.gameObject);if(bombMark!=null)Object.Destroy(bombMark.gameObject);bombMark=null;blastRing=null;ringBroken=true;log.LogWarning("Proximity Bomb blast ring not shown: "+e.Message);}}
/// <summary>
/// Identity fallback for ExplorationAim.Target: it returns the aim point unchanged.
/// </summary>
static Vector3 SameAim(Camera camera,Vector3 current)=>current;
/// <summary>
/// Spaces RingPoints points evenly on a horizontal circle, so point i sits at angle
/// i·2π/RingPoints; a quarter of the way round the point is spot+(0,0,radius). Each point is
/// dropped onto ground found by a 2-unit ray cast down from 1 unit above it, keeps its height when
/// nothing is hit, and is then raised by RingLift.
/// </summary>
static void Lay(LineRenderer ring,Vector3 spot,float radius){for(var i=0;i<RingPoints;i++){var angle=i*Mathf.PI*2f/RingPoints;var p=spot+new Vector3(Mathf.Cos(angle),0,Mathf.Sin(angle))*radius;RaycastHit hit;if(Physics.Raycast(p+Vector3.up,Vector3.down,out hit,2f,Controller.WorldMask,QueryTriggerInteraction.Ignore))p.y=hit.point.y;ring.SetPosition(i,p+Vector3.up*RingLift);}}
/// <summary>
/// Runs only for the armed bomb outside climbing and acting, and a previous exception (discBroken)
/// turns it off for good.
/// </summary>
static void HoldDisc(Re4Rig __instance,ActorPose pose,GameObject weapon,float crouchDrop){if(discBroken||bomb<0||pose==null||weapon==null||pose.Weapon!=bomb||!pose.Armed||pose.Climbing||pose.Acting)return;try{
// When the rig's parent has a Camera it is the first-person body, and it is moved to the fpAnchor
// value. Arm length is measured in body units by dividing by lossyScale.x, which is floored at
// 0.0001. Progress moves toward 1 while aiming at 1/RodGuardTime per second, and the smoothstep
// p²(3−2p) turns 0.25 into 0.156. The tables drop destroyed rigs once they hold more than 32
// entries. The crouch blend applies only in third person and targets 0 while the scaled crouch
// drop exceeds 0.25.
var body=__instance.transform;var shoulder=__instance.Bone(7);var elbow=__instance.Bone(8);var hand=__instance.Bone(10);var leftShoulder=__instance.Bone(13);var leftHand=__instance.Bone(16);if(shoulder==null||elbow==null||hand==null||leftShoulder==null||leftHand==null)return;var parentCamera=body.parent!=null?body.parent.GetComponent<Camera>():null;if(parentCamera!=null&&fpAnchor!=null)body.localPosition=(Vector3)fpAnchor.GetValue(null);var scale=Mathf.Max(.0001f,body.lossyScale.x);var arm=(Vector3.Distance(shoulder.position,elbow.position)+Vector3.Distance(elbow.position,hand.position))/scale;var side=Vector3.left;var up=Vector3.up;var back=Vector3.back;var sideWorld=body.TransformDirection(side);var upWorld=body.TransformDirection(up);var backWorld=body.TransformDirection(back);if(discReady.Count>32)foreach(var r in discReady.Keys.Where(r=>r==null).ToList())discReady.Remove(r);discReady.TryGetValue(__instance,out var progress);progress=discReady[__instance]=Mathf.MoveTowards(progress,pose.Aiming?1:0,Time.deltaTime/RodGuardTime);var ease=progress*progress*(3-2*progress);var lowered=0f;if(parentCamera==null){if(discCrouch.Count>32)foreach(var r in discCrouch.Keys.Where(r=>r==null).ToList())discCrouch.Remove(r);discCrouch.TryGetValue(__instance,out var crouch);var crouched=crouchDrop*body.lossyScale.y>.25f;crouch=discCrouch[__instance]=Mathf.MoveTowards(crouch,pose.Aiming&&!crouched?1:0,Time.deltaTime/CrouchTime);lowered=crouch*crouch*(3-2*crouch);if(lowered>0)Crouch(__instance,lowered);}
// The relaxed and ready poses are worked out in body-local offsets scaled by arm length, then
// blended by ease. The right hand is grip-side, and the disc hangs radius+0.05 below it in the
// relaxed pose.
var shoulderPoint=body.InverseTransformPoint(shoulder.position);var leftShoulderPoint=body.InverseTransformPoint(leftShoulder.position);var chest=(shoulderPoint+leftShoulderPoint)*.5f;var radius=(float)Guns.DiscRadius*scale;var relaxed=Quaternion.LookRotation(backWorld,upWorld);var ready=Quaternion.LookRotation(backWorld,-sideWorld);var targetRotation=Quaternion.Slerp(relaxed,ready,ease);var relaxedWrist=shoulderPoint+(side*DiscHang.x+up*DiscHang.y+back*DiscHang.z)*arm;var relaxedGrip=body.TransformPoint(relaxedWrist)-upWorld*(radius+.05f*scale)-sideWorld*(.02f*scale);var lowWrist=Vector3.Lerp(DiscFront,DiscLow,lowered);var readyGrip=body.TransformPoint(chest+(side*lowWrist.x+up*lowWrist.y+back*lowWrist.z)*arm);var gripWorld=Vector3.Lerp(relaxedGrip,readyGrip,ease);
// The weapon's rotation is set before its position because TransformVector reads the new rotation.
// The point DiscMiddleX along the weapon's local x ends up at handWorld.
var targetWrist=Quaternion.LookRotation(backWorld,sideWorld)*Quaternion.Inverse(Quaternion.LookRotation(Vector3.back,Vector3.up));var targetGrip=Quaternion.LookRotation(backWorld,-sideWorld)*Quaternion.Inverse(Quaternion.LookRotation(LeftFistBar,Vector3.up));var reach=Vector3.Lerp(body.TransformPoint(relaxedWrist),gripWorld+sideWorld*(radius+.04f*scale)+upWorld*(.03f*scale),ease);var elbowHint=Vector3.Lerp(RelaxedElbow,ActiveElbow,ease);__instance.Arm(true,body.InverseTransformPoint(reach),shoulderPoint+(side*elbowHint.x+up*elbowHint.y+back*elbowHint.z)*arm,targetWrist);var handWorld=Vector3.Lerp(hand.position-upWorld*(radius+.05f*scale)-sideWorld*(.02f*scale),gripWorld,ease);weapon.transform.rotation=targetRotation;weapon.transform.position=handWorld-weapon.transform.TransformVector(new Vector3((float)Guns.DiscMiddleX,0,0));var leftReach=Vector3.Lerp(body.TransformPoint(leftShoulderPoint+(-up*.92f+back*.12f-side*.08f)*arm),handWorld-sideWorld*(radius+.04f*scale)+upWorld*(.03f*scale),ease);__instance.Arm(false,body.InverseTransformPoint(leftReach),leftShoulderPoint+(-up*.5f-side*.3f-back*.6f)*arm,Quaternion.Slerp(leftHand.rotation,targetGrip,ease));}catch(Exception e){discBroken=true;log.LogWarning("Proximity Bomb held as RE4Gameplay holds a pistol: "+e.Message);}}
/// <summary>
/// FindIndex gives the Longbow's position in Guns.All, and baseCount turns that into its WeaponSpec
/// index.
/// </summary>
void BowPatches(){longbow=baseCount+Array.FindIndex(Guns.All,g=>g.Name==Guns.Bow.Gun);var h=Patcher;
h.Patch(AccessTools.Method(typeof(Assets),nameof(Assets.Weapon)),null,new(typeof(Plugin).GetMethod(nameof(StringBow),BindingFlags.NonPublic|BindingFlags.Static)));
h.Patch(AccessTools.Method(typeof(Re4Rig),nameof(Re4Rig.Player)),null,new(typeof(Plugin).GetMethod(nameof(DrawBow),BindingFlags.NonPublic|BindingFlags.Static)));
laserBeam=AccessTools.Field(typeof(AimLaser),"beam");
// The beam hook is patched only when the private beam field exists.
if(laserBeam!=null)h.Patch(AccessTools.Method(typeof(AimLaser),"Tick"),null,new(typeof(Plugin).GetMethod(nameof(DotOnly),BindingFlags.NonPublic|BindingFlags.Static)));
else log.LogWarning("AimLaser.beam not found: the Longbow keeps its laser.");}
/// <summary>
/// Runs after AimLaser.Tick, so this setting overrides Tick's: the beam line is off for the Longbow
/// and on for every other weapon.
/// </summary>
static void DotOnly(AimLaser __instance,Controller controller){var beam=laserBeam.GetValue(__instance)as LineRenderer;if(beam!=null&&controller!=null)beam.enabled=controller.State.Weapon!=longbow;}
static Vector3 BowPoint((double x,double y,double z)p)=>new Vector3((float)p.x,(float)p.y,(float)p.z);
/// <summary>
/// The arrow model is added only when a matching .r4m file sits beside the bow model. The model
/// path is passed to the loader without its extension.
/// </summary>
static void StringBow(int index,GameObject __result){if (bowBroken||index!=longbow||__result==null||__result.transform.childCount==0)return;var file=WeaponSpec.All[longbow].Model+"_arrow";if(!File.Exists(file+".r4m"))return;
// The string material is created once and shared by every bow. Only the colour properties that the
// shader has are tinted. Exceptions from the reflected loader arrive wrapped, so the inner message
// is logged.
try{var parent=__result.transform.GetChild(0);var arrow=(GameObject)model.Invoke(null,new object[]{file});arrow.transform.SetParent(parent,false);var bowstring=new GameObject("RE5 bowstring").AddComponent<LineRenderer>();bowstring.transform.SetParent(parent,false);if(stringColour==null){stringColour=new Material(WeaponEffects.Material());var tint=new Color(.16f,.14f,.12f,1);if(stringColour.HasProperty("_UnlitColor"))stringColour.SetColor("_UnlitColor",tint);if(stringColour.HasProperty("_EmissiveColor"))stringColour.SetColor("_EmissiveColor",Color.black);if(stringColour.HasProperty("_Color"))stringColour.color=tint;}bowstring.sharedMaterial=stringColour;bowstring.positionCount=3;bowstring.useWorldSpace=false;bowstring.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;bowstring.receiveShadows=false;Place(parent,arrow.transform,bowstring,0);bows.RemoveAll(b=>b.Weapon==null);bows.Add((__result,parent,arrow.transform,bowstring));}catch(Exception e){bowBroken=true;log.LogWarning("Longbow string not added: "+(e.InnerException??e).Message);}}
/// <summary>
/// The arrow slides back along local −x by drawn, and the string's middle point moves with it, so
/// the nock stays on the string. Width follows the bow's world scale.
/// </summary>
static void Place(Transform bow,Transform arrow,LineRenderer line,float drawn){var at=arrow.localPosition=Vector3.left*drawn;
line.SetPosition(0,BowPoint(Guns.BowTop));
line.SetPosition(1,BowPoint(Guns.BowNock)+at);
line.SetPosition(2,BowPoint(Guns.BowBottom));
line.startWidth=line.endWidth=(float)Guns.BowStringWidth*bow.lossyScale.x;}
static void DrawBow(Re4Rig __instance,ActorPose pose,GameObject weapon){if (bowBroken||longbow<0||pose==null||weapon==null||pose.Weapon!=longbow)return;
// Bows are matched to their entry by the weapon GameObject that StringBow recorded. An unknown
// weapon is left as it is.
try{var index=bows.FindIndex(b=>b.Weapon==weapon);if(index<0)return;var (_,parent,arrow,bowstring)=bows[index];
// The string draws only when the hand is behind the nock by more than HandHold and within BowReach of
// its axis, capped at BowDrawMax. It also draws during a reload action.
var hand=__instance.Bone(10);var drawn=0f;if(hand!=null&&pose.Armed&&!pose.Climbing&&(!pose.Acting||pose.Action=="reload")){var nock=BowPoint(Guns.BowNock);var to=parent.InverseTransformPoint(hand.position)-nock;var back=-to.x-HandHold;var off=new Vector2(to.y,to.z).magnitude;if(back>0&&off<BowReach)drawn=Mathf.Min(back,BowDrawMax);}
// With no hand bone, or with the hand out of reach, drawn stays 0 and the string rests straight.
Place(parent,arrow,bowstring,drawn);}catch(Exception e){bowBroken=true;log.LogWarning("Longbow string left still: "+e.Message);}}
void BurstPatches(){foreach(var burst in Guns.Bursts){
// Guns listed in steady get no burst retiming.
var index=baseCount+Array.FindIndex(Guns.All,g=>g.Name==burst.Gun);if(steady.Contains(index))continue;
// Stores the burst's round count and the last frame of the weapon's fire clip, which BurstFrame
// uses to place the animation.
bursts[index]=(burst.Rounds,OriginalMotion.Clip(WeaponSpec.All[index].AnimationBank+"_fire").MaxFrame);}
var h=Patcher;
h.Patch(AccessTools.Method(typeof(ArsenalCombat),nameof(ArsenalCombat.Tick)),null,new(typeof(Plugin).GetMethod(nameof(RetimeBursts),BindingFlags.NonPublic|BindingFlags.Static)));
foreach(var kick in Guns.Kicks){
var index=baseCount+Array.FindIndex(Guns.All,g=>g.Name==kick.Gun);
// A kicking gun takes its round count from its first Bursts entry, or 1 when it has none.
kicks[index]=(kick.Angle,Guns.Bursts.Where(b=>b.Gun==kick.Gun).Select(b=>b.Rounds).DefaultIfEmpty(1).First());}
if(kicks.Count>0)h.Patch(AccessTools.Method(typeof(SourceGripAim),nameof(SourceGripAim.Actor)),null,new(typeof(Plugin).GetMethod(nameof(Kick),BindingFlags.NonPublic|BindingFlags.Static)));}
/// <summary>
/// Rounds are keyed by the encoded shot time, and the whole table is cleared once it holds more
/// than 32 entries.
/// </summary>
static void KickRounds(float stamp,int rounds){if(kickRounds.Count>32)kickRounds.Clear();kickRounds[stamp]=rounds;}
/// <summary>
/// A shot from a gun that kicks moves the shooter's ShotAt below ShotStamp, so RE4Gameplay plays no
/// recoil of its own and Kick reads the shot's time and rounds from the stamp.
/// </summary>
static void NoKick(Packet p){if(p.Op!="shot"||!kicks.ContainsKey(p.Index))return;var pose=Presentation.Get(p.Client);if(pose==null||pose.ShotAt<=ShotStamp)return;pose.ShotAt=ShotStamp-pose.ShotAt;KickRounds(pose.ShotAt,RoundsFired(p));}
/// <summary>
/// Only encoded shots (ShotAt ≤ ShotStamp) from guns in kicks are handled.
/// </summary>
static void Kick(Re4Rig rig,GameObject weapon,ActorPose pose){if(kickBroken||weapon==null||pose==null||pose.ShotAt>ShotStamp||!kicks.TryGetValue(pose.Weapon,out var kick))return;
// The weapon, grip bone and other hand all turn by the same rotation about the grip's position, so
// the hands stay on the gun. Grip bone 16 pairs with hand 10 and elbow 8; any other grip bone
// pairs with 16 and 14.
try{var age=Time.time-(ShotStamp-pose.ShotAt);var angle=Guns.KickAngle(age,kick.Angle,kickRounds.TryGetValue(pose.ShotAt,out var rounds)?rounds:kick.Rounds,WeaponSpec.All[pose.Weapon].Interval);if(angle<=0)return;var grip=rig.Bone(HeldWeaponRules.For(pose.Weapon).GripBone);var otherHand=rig.Bone(HeldWeaponRules.For(pose.Weapon).GripBone==16?10:16);var otherElbow=rig.Bone(HeldWeaponRules.For(pose.Weapon).GripBone==16?8:14);if(grip==null)return;var around=Quaternion.AngleAxis(-angle,weapon.transform.right);var pivot=grip.position;var hand=otherHand!=null?pivot+around*(otherHand.position-pivot):Vector3.zero;var handTurn=otherHand!=null?around*otherHand.rotation:Quaternion.identity;weapon.transform.position=pivot+around*(weapon.transform.position-pivot);weapon.transform.rotation=around*weapon.transform.rotation;grip.rotation=around*grip.rotation;if(weapon==firstPersonWeapon?.GetValue(null)as GameObject)lastKick=(weapon,pivot,around,Time.frameCount);if(otherHand!=null&&otherElbow!=null&&pose.Aiming&&HeldWeaponRules.SupportIK(pose.Weapon)&&OnGun(rig)>=1)rig.Arm(HeldWeaponRules.For(pose.Weapon).GripBone==16,rig.transform.InverseTransformPoint(hand),rig.transform.InverseTransformPoint(otherElbow.position),handTurn);}catch(Exception e){kickBroken=true;log.LogWarning("Gun kick stopped: "+e.Message);}}
/// <summary>
/// Runs after ArsenalCombat.Tick. It does nothing without burst guns, a connected session, or a
/// round.
/// </summary>
static void RetimeBursts(){if(bursts.Count==0||!Session.Connected||StartOfRound.Instance==null)return;
try{foreach(var player in StartOfRound.Instance.allPlayerScripts){if(player==null)continue;var id=player.actualClientId;var pose=Presentation.Get(id);if(!pose.Armed||!bursts.TryGetValue(pose.Weapon,out var burst)){pulls.Remove(id);continue;}
// A ShotAt that differs from the value written last tick is a new shot, so the burst restarts from
// it.
if(!pulls.TryGetValue(id,out var pull)||pose.ShotAt!=pull.stamp)pull.start=pose.ShotAt;
var frame=Guns.BurstFrame(Time.time-pull.start,burst.rounds,WeaponSpec.All[pose.Weapon].Interval,burst.last);
// Sets ShotAt back by frame/30 seconds so the fire animation shows that frame; for example, frame
// 6 gives now−0.2. A negative frame parks ShotAt at −10, and stamp keeps the written value for the
// next comparison.
pull.stamp=pose.ShotAt=frame<0?-10:Time.time-(float)frame/30f;
// An exception empties bursts, which stops all retiming.
pulls[id]=pull;}}catch(Exception e){bursts.Clear();log.LogWarning("Burst animation left to RE4Gameplay: "+e.Message);}}
/// <summary>
/// Writes into the private sounds table of Assets. Call files that are missing are skipped quietly.
/// </summary>
static void LoadCalls(string member,Re5.Converter.Suit suit){var sounds=Traverse.Create(typeof(Assets)).Field<Dictionary<string,AudioClip>>("sounds").Value;int loaded=0;
for(int i=0;i<Cast.Calls.Length;i++){var file=Re5.Converter.CallFile(suit,i);if(!File.Exists(file))continue;
// Blocks the calling thread for up to 5 seconds per clip. A request that has not finished by then
// counts as a failure and is skipped.
using(var request=UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(new Uri(file).AbsoluteUri,AudioType.OGGVORBIS)){request.SendWebRequest();var wait=System.Diagnostics.Stopwatch.StartNew();while(!request.isDone&&wait.ElapsedMilliseconds<5000)System.Threading.Thread.Sleep(1);if(request.result!=UnityEngine.Networking.UnityWebRequest.Result.Success){log.LogWarning(member+"'s call "+Cast.Calls[i].label+" not loaded: "+request.error);continue;}
// The sound key is the voice, then CallSound+i padded to three digits; for example, index 7 gives
// "_007".
sounds[$"{suit.Voice}_{Cast.CallSound+i:000}"]=UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(request);loaded++;}}
// A character becomes a caller only when every call loaded.
if(loaded==Cast.Calls.Length)callers.Add(member);
log.LogInfo($"{member}: {loaded} of {Cast.Calls.Length} RE5 partner calls (hold {ModBindings.Label("Voice")} + arrow keys).");}
void CallPatches(){var h=Patcher;
h.Patch(AccessTools.Method(typeof(ArsenalCombat),nameof(ArsenalCombat.Tick)),null,new(typeof(Plugin).GetMethod(nameof(AskForCall),BindingFlags.NonPublic|BindingFlags.Static)));
// RelayCall runs before Session.Process, while SayCall runs after Session.Apply.
h.Patch(AccessTools.Method(typeof(Session),nameof(Session.Process)),new(typeof(Plugin).GetMethod(nameof(RelayCall),BindingFlags.NonPublic|BindingFlags.Static)));
h.Patch(AccessTools.Method(typeof(Session),nameof(Session.Apply)),null,new(typeof(Plugin).GetMethod(nameof(SayCall),BindingFlags.NonPublic|BindingFlags.Static)));}
/// <summary>
/// Returns the character name only for characters whose calls all loaded, and null otherwise.
/// </summary>
static string CallerOf(PlayerControllerB player){var name=PlayableCharacters.For(player)?.Name;return name!=null&&callers.Contains(name)?name:null;}
}}
