/*
 * These tests drive the stub's player loop directly with Engine.Run, which stops on a condition or
 * a frame count, and check Log, TransparencyCamera, JSON replies and TimerUtils. All tests share
 * one scene, so each destroys the GameObjects it adds. The TimerUtils instance, however, stays for
 * later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using common;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The tests share the engine's scene, and the guard tests the machine's guard processes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests
{
    static void Frames(int count)
    {
        int frame = 0;
        // The condition is checked before each frame, so exactly count frames run; for example, a
        // count of 2 runs frames 0 and 1.
        Engine.Run(() => frame++ < count);
    }

    [Fact]
    public void LogPrintsVersionAtStartAndTimePrefix()
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured because the stub's Debug.Log writes to Console. It is
        // restored, and the Log object removed, even if a step throws.
        Console.SetOut(output);
        GameObject go = new GameObject("Log");
        try
        {
            go.AddComponent<Log>();
            Frames(2);
            Log.Instance.Info("hello");
        }
        finally
        {
            Console.SetOut(console);
            GameObject.Destroy(go);
        }
        // The output must be exactly two lines with a time prefix: the version, then hello.
        Assert.Matches(@"^\[\d\d:\d\d:\d\d\]版本v" + Regex.Escape(Application.version) + @"\n\[\d\d:\d\d:\d\d\]hello\n$", output.ToString());
    }

    [Fact]
    public void CameraBlitsEachFrameToTheScreen()
    {
        GameObject camera = new GameObject("Camera");
        camera.AddComponent<TransparencyCamera>();
        // Distinct values make a Screen equal to Frame show that a copy was made.
        for (int i = 0; i < Engine.Frame.pixels.Length; i++) Engine.Frame.pixels[i] = i + 1;
        Frames(1);
        GameObject.Destroy(camera);
        Assert.Equal(Engine.Frame.pixels, Engine.Screen.pixels);
    }

    [Fact]
    public void RepliesFillFromJson()
    {
        GetUserSaveGamesRespond saves = JsonConvert.DeserializeObject<GetUserSaveGamesRespond>(
            "{\"status\":1,\"msg\":\"成功\",\"ok\":\"yes\",\"data\":[{\"openId\":\"o1\",\"gameId\":\"g1\",\"saveName\":\"s1\"},{\"openId\":\"o2\",\"gameId\":\"g2\",\"saveName\":\"s2\"}]}");
        Assert.Equal((1, "成功", "yes"), (saves.status, saves.msg, saves.ok));
        Assert.Equal(new[] { "o1/g1/s1", "o2/g2/s2" }, saves.data.Select(save => save.openId + "/" + save.gameId + "/" + save.saveName));
        // A reply with no data leaves the list null.
        Assert.Null(JsonConvert.DeserializeObject<GetUserSaveGamesRespond>("{\"status\":0}").data);
        // The JSON boolean true must end up as the string "true".
        Assert.Equal("true", JsonConvert.DeserializeObject<AdultVerifyRespondData>("{\"state\":1,\"isOpen\":true}").isOpen);
    }

    [Fact]
    public void CountdownUpdatesAfterDelayThenEachIntervalAndCompletesOnce()
    {
        List<float> remaining = new List<float>();
        int completed = 0;
        // With a 2 s countdown, a 0.2 s delay and a 0.5 s interval, updates fall due at elapsed
        // 0.2, 0.7, 1.2 and 1.7 s. The next one, at 2.2 s, is past the end, so there are four
        // values. Each is at most 2 minus its due time, and the 0.2 s range allows for late
        // frames.
        TimerUtils.getInstance().setCountdown(2, () => completed++, remaining.Add, 0.5f, 0.2f);
        Stopwatch clock = Stopwatch.StartNew();
        Engine.Run(() => completed == 0 && clock.Elapsed.TotalSeconds < 5);
        // The extra frames show that onComplete is not called again after the timer is gone.
        Frames(5);
        Assert.Equal(1, completed);
        float[] expected = { 1.8f, 1.3f, 0.8f, 0.3f };
        Assert.Equal(expected.Length, remaining.Count);
        for (int i = 0; i < expected.Length; i++) Assert.InRange(remaining[i], expected[i] - 0.2f, expected[i]);
    }

    [Fact]
    public void RemovedTimerStops()
    {
        int updates = 0;
        TimerUtils timers = TimerUtils.getInstance();
        // A countdown of int.MaxValue seconds does not end during the test, and a delay of 0 gives
        // an update on the first frame.
        int id = timers.setCountdown(int.MaxValue, null, _ => updates++, 0.05f, 0);
        Frames(3);
        Assert.True(id > 0 && updates > 0);
        timers.removeTimer(id);
        int seen = updates;
        // No update arrives in the ten frames after removal.
        Frames(10);
        Assert.Equal(seen, updates);
    }
}
