// The starts that need a process of their own: a server without the mod (4), a headless dedicated
// server (23), and a game without own designs. Each runs the example start with a script in a
// fresh working folder and reads what it prints.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace VikingBalloon.Tests;

/// <summary>
/// Each test joins the shared Envelope and Airship steps with its own commands, runs them through
/// Start and checks the captured output; tests in the "Game" collection run one after another, and
/// each Start call uses its own temporary folder.
/// </summary>
[Collection("Game")]
public class StartTests
{
    /// <summary>
    /// Every command ends with a newline, so scripts made by joining these strings keep one command
    /// per line.
    /// </summary>
    private const string Envelope = "give TrollHide 20\ngive WolfPelt 10\ngive LeatherScraps 20\ngive Resin 20\ncraft VB_Envelope\n";
    private const string Airship = "give FineWood 40\ngive IronNails 80\ngive SurtlingCore 4\ngive DragonTear 5\nbuild VB_Airship -50 0\nwait 4\n";

    private static string Start(string option, string script)
    {
        // The folder gets a unique name under the temp path, so parallel or repeated runs never
        // share a script file.
        string folder = Directory.CreateTempSubdirectory("vb-start-").FullName;
        File.WriteAllText(Path.Combine(folder, "script.txt"), script);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        // Example.dll must sit beside the test assembly; the option, when given, goes before the
        // script name.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        // A null option runs the default start, as the last test does.
        if (option != null)
            start.ArgumentList.Add(option);
        start.ArgumentList.Add("script.txt");
        try
        {
            using Process process = Process.Start(start);
            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
        finally
        {
            // The recursive delete runs even when the start or the read throws.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Job04_ServerWithoutTheModHidesTheAirship()
    {
        string output = Start("--server-without-mod", Envelope + Airship);
        Assert.Contains("crafted VB_Envelope at piece_workbench", output);
        Assert.Contains("\nVB_Airship isn't in the hammer\n", output);
        Assert.Contains("[Info   :Viking Balloon] Server doesn't run Viking Balloon, the airship is hidden in the hammer", output);
    }

    [Fact]
    public void Job23_HeadlessServerRegistersAndSimulatesWithoutPanel()
    {
        string output = Start("--headless", Envelope + "inventory\n" + Airship + "helm\ngive VB_SwampPitch 10\ninteract burner alt\nhold Jump\nwait 16\nshow\nhud\n");
        Assert.Contains("crafted VB_Envelope at piece_workbench", output);
        Assert.Contains("] VB_Envelope x1\n", output);
        Assert.Contains("built VB_Airship at (-50.00, 32.00, 0.00)", output);
        // Group 1 is the height and group 2 the vertical speed, and "burner 1.00" must be on the
        // next line: for "12.30 m above ground, velocity (0.00, 2.10, 0.00)", 12.3 > 5 and 2.1 > 1
        // pass. With no match the groups are empty and float.Parse throws, so the test fails.
        Match show = Regex.Match(output, @"([\d.]+) m above ground, velocity \(0\.00, ([\d.]+), 0\.00\)\n.*burner 1\.00");
        Assert.True(float.Parse(show.Groups[1].Value, CultureInfo.InvariantCulture) > 5f);
        Assert.True(float.Parse(show.Groups[2].Value, CultureInfo.InvariantCulture) > 1f);
        Assert.Contains("  panel hidden\n", output);
        Assert.DoesNotContain("Error", output);
        Assert.DoesNotContain("\n! ", output);
    }

    [Fact]
    public void WithoutOwnDesignsTheBrushIsNotOfferedAndPaintsNothing()
    {
        string output = Start(null, Envelope + Airship + "craft VB_Brush\ngive VB_Brush 1\nuse VB_Brush helm\nshow\n");
        Assert.Contains("\nno recipe for VB_Brush\n", output);
        Assert.Contains("[Message] There are no designs to paint", output);
        Assert.Contains("livery \"\" (VB_Envelope)", output);
    }
}
