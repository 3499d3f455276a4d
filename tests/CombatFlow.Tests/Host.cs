using System.Text.RegularExpressions;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CombatFlow.Tests;

// The host's part for a test, as the loader and the engine play it in the game: the plug-in's
// .cfg in a fresh working folder, the plug-in created and woken, frames run, and the lines it
// printed collected. The game's static state is cleared on the way out.
internal sealed class Host : IDisposable
{
    internal const string DebugOn = "[Advanced]\nDebug log = true";
    internal static readonly int TagAttack = Animator.StringToHash("attack");
    internal static readonly int TagEmote = Animator.StringToHash("emote");

    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _out = new();
    private readonly string _cwd = Environment.CurrentDirectory;
    internal readonly Player Player = new();
    internal readonly Plugin Plugin;

    internal Host(params string[] cfg)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.WriteAllLines(Path.Combine(dir, "BepInEx", "config", "Renlarex.CombatFlow.cfg"), cfg);
        Environment.CurrentDirectory = dir;
        Console.SetOut(_out);
        MessageHud.instance = new MessageHud();
        Player.m_localPlayer = Player;
        Plugin = new Plugin();
        Plugin.SendMessage("Awake");
    }

    internal Animator Animator => Player.m_animator;

    internal void Frame(float dt = 0.02f, KeyCode key = KeyCode.None)
    {
        Time.time += dt;
        Time.frameCount++;
        MonoUpdaters.UpdateCount++;
        Input.KeysDown.Clear();
        if (key != KeyCode.None) Input.KeysDown.Add(key);
        Plugin.SendMessage("Update");
        Plugin.SendMessage("OnGUI");
    }

    // The player's weapon with its primary chain and secondary attack.
    internal ItemDrop.ItemData Wield(string name, string primary, int levels, string secondary)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_name = name;
        item.m_shared.m_attack = new Attack { m_attackAnimation = primary, m_attackChainLevels = levels };
        item.m_shared.m_secondaryAttack = new Attack { m_attackAnimation = secondary };
        return Player.m_currentWeapon = item;
    }

    internal ItemDrop.ItemData Sword() => Wield("Sword", "swing_longsword", 3, "sword_secondary");

    // The current attack, a clone of the weapon's, at the given chain level.
    internal Attack Start(Attack template, int level = 0)
    {
        var attack = template.Clone();
        attack.m_currentAttackCainLevel = level;
        attack.m_character = Player;
        return Player.m_currentAttack = attack;
    }

    // The animator in the given state, at time t of a clip whose Hit events are at hits.
    internal void State(string clipName, float t, int tag, params float[] hits)
    {
        var clip = new AnimationClip
        {
            name = clipName, length = 1f,
            events = hits.Select(h => new AnimationEvent { time = h, functionName = "Hit" }).ToArray(),
        };
        Animator.inTransition = false;
        Animator.current = new AnimatorStateInfo
        { tagHash = tag, fullPathHash = Animator.StringToHash(clipName), normalizedTime = t, speed = 1f };
        Animator.currentClips.Clear();
        Animator.currentClips.Add(new AnimatorClipInfo { clip = clip, weight = 1f });
    }

    // The swing's hit at t of the clip, raised as the animation does.
    internal void Hit(string clipName, float t, params float[] hits)
    {
        State(clipName, t, TagAttack, hits);
        Player.OnAttackTrigger();
    }

    internal string[] Lines(string ev) =>
        _out.ToString().Split('\n').Where(l => Regex.IsMatch(l, $" ev={ev}( |\\r?$)")).ToArray();

    internal string Output => _out.ToString();

    public void Dispose()
    {
        Player.m_localPlayer = null;
        GUIUtility.keyboardControl = 0;
        Frame(10f);
        Plugin.SendMessage("OnDestroy");
        Console.SetOut(_console);
        Environment.CurrentDirectory = _cwd;
    }
}
