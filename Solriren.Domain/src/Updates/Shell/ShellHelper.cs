namespace Solriren.Domain.Updates.Shell;

public static class ShellHelper
{
    /// <summary>
    /// Runs the command with /bin/bash -c, waits for it and returns what it wrote to standard
    /// output.
    /// </summary>
    public static string Bash(string command)
    {
        var startInfo = new ProcessStartInfo("/bin/bash")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        startInfo.ArgumentList.Add("-c");
        startInfo.ArgumentList.Add(command);
        using var process = Process.Start(startInfo);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
