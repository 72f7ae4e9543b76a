/*
 * Tests the sleep helpers and the WinPE command helper of UpdateBIOS. SetThreadExecutionState
 * returns the previous state, so each check sets a new state and compares what comes back with
 * what the helper had set. The wpeutil test sets WPEUTIL_LOG to a temp file and expects the
 * command text to appear in it.
 */
using System;
using System.IO;
using System.Threading;
using CyvoNix.Header;
using CyvoNix.Source;
using Xunit;
using ExecutionFlag = CyvoNix.Reference.Win32API.ExecutionFlag;
using Win32API = CyvoNix.Reference.Win32API;

public class SleepAndWinPETests
{
    [Fact]
    public void SleepCallsSetTheExecutionState()
    {
        var update = new UpdateBIOS(new GlobalVar());

        update.PreventSleep(true);
        // PreventSleep(true) must have set System, Display and Continuous; this call also leaves
        // Continuous alone as the state.
        Assert.Equal(ExecutionFlag.System | ExecutionFlag.Display | ExecutionFlag.Continuous, Win32API.SetThreadExecutionState(ExecutionFlag.Continuous));

        update.PreventSleep(false);
        update.ResetSleepTimer(true);
        // After PreventSleep(false) and then ResetSleepTimer(true), the state is System with
        // Continuous, without Display.
        Assert.Equal(ExecutionFlag.System | ExecutionFlag.Continuous, Win32API.SetThreadExecutionState(ExecutionFlag.System | ExecutionFlag.Continuous));

        update.RestoreSleep();
        Assert.Equal(ExecutionFlag.Continuous, Win32API.SetThreadExecutionState(ExecutionFlag.Continuous));
    }

    [Fact]
    public void ExitWithRootPassWordRestoresSleepShowsTheMessageAndReturns()
    {
        var update = new UpdateBIOS(new GlobalVar { rootPassWord = true });
        update.PreventSleep(true);

        // With rootPassWord set, aflashExit shows exactly one message box, restores the sleep
        // state and returns, so the test goes on.
        Assert.Equal(1, UpdateBIOSTests.CloseMessageBoxes(() => update.aflashExit("Flash failed")));
        Assert.Equal(ExecutionFlag.Continuous, Win32API.SetThreadExecutionState(ExecutionFlag.Continuous));
    }

    [Fact]
    public void WpeutilRunsTheCommand()
    {
        string log = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("WPEUTIL_LOG", log);
        try
        {
            new UpdateBIOS(new GlobalVar()).wpeutil("reboot");

            // The log may fill after wpeutil returns, so this waits up to about five seconds (100
            // × 50 ms).
            for (int i = 0; i < 100 && new FileInfo(log).Length == 0; ++i)
                Thread.Sleep(50);
            Assert.Equal("reboot\n", File.ReadAllText(log));
        }
        finally
        {
            // Cleared so later tests don't see it.
            Environment.SetEnvironmentVariable("WPEUTIL_LOG", null);
            File.Delete(log);
        }
    }
}
