/*
 * Exercises the Net_ST client through its public calls. Ask makes a fresh ScriptNet and lets the
 * given call queue a request on it. It then steps Receive_Coroutine on the engine until that ends
 * and returns the reply, whose tokens the tests read in order. Online tests run inside
 * Engine.Server() and need JoinAndLogin first; the offline and heart tests use client state only.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NetTests
{
    const int HeartSec = 1800;

    /// <summary>
    /// xUnit builds a new instance per test, so every test begins with a fresh engine and a
    /// disconnected client.
    /// </summary>
    public NetTests() { Engine.Fresh(); Net_ST.I.SetDisConnect(); }

    static Net_ST.QueueObj Ask(System.Action<ScriptNet> call)
    {
        var sender = new ScriptNet();
        var reply = new Net_ST.QueueObj();
        call(sender);
        bool done = false;
        // Engine.Run steps until the predicate holds, and Wait flips done only after the inner
        // receive routine has ended.
        Engine.Run(Wait(Net_ST.I.Receive_Coroutine(sender, reply), () => done = true), () => done);
        return reply;
    }

    static System.Collections.IEnumerator Wait(System.Collections.IEnumerator routine, System.Action then)
    {
        yield return routine;
        then();
    }

    static void JoinAndLogin()
    {
        Net_ST.I.Connect(false, null);
        Net_Result join = null, login = null;
        Engine.Run(Net_ST.I.QUICK_JOIN(r => join = r), () => join != null);
        Engine.Run(Net_ST.I.QUICK_LOGIN(r => login = r), () => login != null);
        Assert.True(join.IsSuccess);
        Assert.True(login.IsSuccess);
    }

    [Fact]
    public void GuestJoinThenLoginAndVersionCheck()
    {
        using (Engine.Server())
        {
            JoinAndLogin();
            Assert.False(string.IsNullOrEmpty(Net_ST.I.LOADTEXT("LOGIN_UID")));
            Assert.False(string.IsNullOrEmpty(Net_ST.I.m_LoginId));
            var ver = Ask(s => Net_ST.I.Call_PublicValue(s, "ver_and"));
            Assert.Equal(IS_ERROR.OK, ver.IsError);
            Assert.Equal("ver_and", ver.m_msg_receive.NextToken());
            Assert.Equal("1", ver.m_msg_receive.NextToken());
        }
    }

    [Fact]
    public void CouponAnswersAndSavedValueComesBack()
    {
        using (Engine.Server())
        {
            JoinAndLogin();
            // The first answer is success and the second is used, so CPC must turn the spaced,
            // hyphened, lowercase form into the same code that the second call sends as
            // WELCOME2024.
            Assert.Equal("success", Ask(s => Net_ST.I.Call_UseCoupon(s, Net_ST.I.CPC(" welcome-2024 "))).m_msg_receive.NextToken());
            Assert.Equal("used", Ask(s => Net_ST.I.Call_UseCoupon(s, "WELCOME2024")).m_msg_receive.NextToken());
            Assert.Equal("fake", Ask(s => Net_ST.I.Call_UseCoupon(s, "NOPE")).m_msg_receive.NextToken());

            bool saved = false;
            Engine.Run(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "gem", "120" } }, () => saved = true), () => saved);
            Assert.Equal("120", Ask(s => Net_ST.I.Call_PrivateValGet(s, "gem")).m_msg_receive.NextToken());
        }
    }

    [Fact]
    public void OfflineTheCallsFailOverAndValuesStayLocal()
    {
        Net_ST.I.Connect(false, null);
        Assert.False(Net_ST.I.IsConnect());
        // With no server, Connect leaves the client offline, and the reply carries a socket
        // timeout instead of an answer.
        Assert.Equal(MSG_TYPE.SOCKET_TIMEOUT, Ask(s => Net_ST.I.Call_PublicValue(s, "ver_and")).m_netType);

        bool saved = false;
        Engine.Run(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "gem", "777" }, { "item_hammer", "4" } }, () => saved = true), () => saved);
        Player.Reset();     // a new start reads the saved file
        var data = new Dictionary<string, string> { { "gem", "0" }, { "item_hammer", "0" }, { "planet_info", "" } };
        bool loaded = false;
        // OFF_Load fills the given dictionary in place; the hammer count also lands in
        // INVEN_HAMMER.
        Engine.Run(Net_ST.I.OFF_Load(data, () => loaded = true), () => loaded);
        Assert.Equal("777", data["gem"]);
        Assert.Equal(4, (int)Net_ST.I.INVEN_HAMMER);
    }

    [Fact]
    public void HeartsRefillOneAtATimeUpToTheMaximum()
    {
        Net_ST.I.INVEN_HEART = 3;
        Assert.Equal(HeartSec, Net_ST.I.INVEN_HEART_SEC);
        float frame = Player.FrameTime;
        Player.FrameTime = 10f;
        Player.Run(HeartSec + 100);
        Assert.Equal(4, Net_ST.I.INVEN_HEART);
        // With FrameTime at 10, time moves in coarse steps, so the timer is checked within 10 of
        // HeartSec - 100 rather than exactly.
        Assert.InRange(Net_ST.I.INVEN_HEART_SEC, HeartSec - 110, HeartSec - 90);
        Player.Run(HeartSec * 3);
        Player.FrameTime = frame;
        Assert.Equal(Net_ST.I.INVEN_HEART_MAX, Net_ST.I.INVEN_HEART);
        // Once hearts reach INVEN_HEART_MAX, the timer reads 0.
        Assert.Equal(0, Net_ST.I.INVEN_HEART_SEC);
    }
}
