/*
 * Tests startup and the patching and component helpers. Starting the game a second time must keep
 * the one CoreManager and its nine managers, all on the music manager's object, and must log each
 * startup line once. RebPatcher has to log a failure, without patching, when the target or the
 * handler is missing. AddIl2CppComponent must register a type once and refuse to add a second
 * component of that type to the same object.
 */
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using Rebellion.CoreManager.Managers;
using Rebellion.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests;

public class StartTests
{
    public StartTests() => TestGame.Start();

    [Fact]
    public void StartingTheGameTwiceGivesOneCoreManagerWithItsManagersOnOneObject()
    {
        var core = CoreManager.CoreManager.Current;
        // The second start must be a no-op, so the same CoreManager stays current.
        TestGame.Game.Start();

        Assert.Same(core, CoreManager.CoreManager.Current);
        // The manager list is private, so it is read by reflection.
        var managers = (List<GameManagerRebBase>)typeof(CoreManager.CoreManager).GetField("m_managers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(core);
        Assert.Equal(9, managers.Count);
        Assert.All(managers, m => Assert.Same(MusicManagerReb.Current.gameObject, m.gameObject));
        Assert.Single(managers.OfType<DeveloperCommandManager>());
        Assert.Single(managers.OfType<GamePlayTrailerManager>());
        // Reading from mark 0 covers the whole log, so each startup line must appear once in
        // total, even after two starts.
        var log = TestGame.LogSince(0);
        foreach (var line in new[] { "Rebellion Loaded!", "CoreManager initiated!!", "Rebellion INITIATED!" })
            Assert.Single(Regex.Matches(log, Regex.Escape(line)));
    }

    private class NoHandlers { }

    [Fact]
    public void RebPatcherLogsAndPatchesNothingWithoutTargetOrHandler()
    {
        var patcher = new RebPatcher<NoHandlers>("Probe");
        var mark = TestGame.Mark;

        // Three failure paths: no such method, no handler named
        // PLOC_Base__UpdateHorizontalVelocityOnGround__Postfix in NoHandlers, and a getter for a
        // missing property. Each one is logged, and none leaves a patch under the patcher's
        // Harmony id.
        patcher.Patch<PLOC_Base>("NoSuchMethod", HarmonyPatchType.Postfix, BindingFlags.Instance | BindingFlags.Public);
        patcher.Patch<PLOC_Base>(nameof(PLOC_Base.UpdateHorizontalVelocityOnGround), HarmonyPatchType.Postfix, BindingFlags.Instance | BindingFlags.Public);
        patcher.Patch<PLOC_Base>("NoSuchProperty", HarmonyPatchType.Postfix, MethodType.Getter, BindingFlags.Instance | BindingFlags.Public);

        var log = TestGame.LogSince(mark);
        Assert.Contains("Probe - FAILED: Patching [PLOC_Base.NoSuchMethod] MethodInfo has returned null!", log);
        Assert.Contains("Probe - FAILED: Patching [PLOC_Base.UpdateHorizontalVelocityOnGround] Could not get my method [PLOC_Base__UpdateHorizontalVelocityOnGround__Postfix]", log);
        Assert.Contains("Probe - ERROR: Fatal error has occurred when patching [PLOC_Base.NoSuchProperty]", log);
        Assert.False(Harmony.HasAnyPatches("RebellionPatcher - Probe"));
    }

    private class Probe : MonoBehaviour { }

    [Fact]
    public void AddIl2CppComponentRegistersOnceAndRefusesADuplicate()
    {
        var gameObject = new GameObject();
        var mark = TestGame.Mark;

        var first = gameObject.AddIl2CppComponent<Probe>();
        // A second add on the same object returns null, while another object still gets its own
        // component; the type is registered, and that is logged once.
        var second = gameObject.AddIl2CppComponent<Probe>();
        var other = new GameObject().AddIl2CppComponent<Probe>();

        Assert.NotNull(first);
        Assert.Null(second);
        Assert.NotNull(other);
        Assert.True(ClassInjector.IsTypeRegisteredInIl2Cpp<Probe>());
        Assert.Single(Regex.Matches(TestGame.LogSince(mark), "Now registering component type"));
        Assert.Same(first, gameObject.GetComponent<Probe>());
    }
}
