// The host's part, which BepInEx and Unity play in the game, and no more: it creates the
// plug-in as the loader does (its ConfigFile reads BepInEx/config/Renlarex.CombatFlow.cfg under
// the working folder), calls Awake, then runs frames in which the local player plays the last
// swing of the sword's light combo, that swing's hit event fires, and F8 is pressed once.
using CombatFlow;
using UnityEngine;

MessageHud.instance = new MessageHud();
var plugin = new Plugin();
plugin.SendMessage("Awake");

var sword = new ItemDrop.ItemData();
sword.m_shared.m_name = "Sword";
sword.m_shared.m_attack = new Attack { m_attackAnimation = "swing_longsword", m_attackChainLevels = 3 };
sword.m_shared.m_secondaryAttack = new Attack { m_attackAnimation = "sword_secondary" };
var player = new Player { m_currentWeapon = sword };
Player.m_localPlayer = player;

// The third swing (level 2 of 3) on a clip with one Hit event at 0.4 s.
var attack = sword.m_shared.m_attack.Clone();
attack.m_currentAttackCainLevel = 2;
player.m_currentAttack = attack;
var clip = new AnimationClip
{
    name = "Attack3", length = 1.2f,
    events = [new AnimationEvent { time = 0.4f, functionName = "Hit" }],
};
player.m_animator.current = new AnimatorStateInfo
{
    tagHash = Animator.StringToHash("attack"), fullPathHash = Animator.StringToHash("Base Layer.Attack3"),
    normalizedTime = 0.4f / 1.2f, speed = 1f,
};
player.m_animator.currentClips.Add(new AnimatorClipInfo { clip = clip, weight = 1f });

for (var frame = 1; frame <= 3; frame++)
{
    Time.frameCount = frame;
    Time.time = 10f + frame / 60f;
    MonoUpdaters.UpdateCount = frame;
    Input.KeysDown.Clear();
    if (frame == 3) Input.KeysDown.Add(KeyCode.F8);
    plugin.SendMessage("Update");
    if (frame == 1)
    {
        // The swing's hit event, as the animation raises it.
        player.OnAttackTrigger();
        Console.WriteLine("animator triggers: " + string.Join(",", player.m_animator.triggers));
    }
    plugin.SendMessage("OnGUI");
}
plugin.SendMessage("OnDestroy");
