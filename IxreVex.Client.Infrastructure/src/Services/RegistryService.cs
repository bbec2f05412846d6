/*
 * Adds, deletes and queries string values under HKEY_CURRENT_USER by running reg.exe as a hidden
 * child process instead of calling the registry API. Each public method builds reg.exe arguments,
 * runs them through ExecuteCommandAsProcess and reads back whether the process ran and what it
 * printed. The add and delete methods log the outcome and return the success flag; the exists
 * check inspects the printed output.
 */
using IxreVex.Client.Common.Helpers;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;
public class RegistryService : IRegistryService
{
    private const string CommandExecutionEnvironmentProvider = "reg.exe";
    private readonly ILogger<RegistryService> _logger;

    public RegistryService(ILogger<RegistryService> logger)
    {
        _logger = logger;
    }

    public async Task<bool> AddOrUpdateRegistryValue(string pathToRegistry, string registryName, string registryValue)
    {
        // The value is stored as the quoted text followed by " --tray": a value of C:\App\app.exe
        // becomes "C:\App\app.exe" --tray. /t REG_SZ sets a string type and /f overwrites without
        // prompting.
        var res = await ExecuteCommandAsProcess("add", $"HKCU\\{pathToRegistry}", "/v", registryName, "/t", "REG_SZ", "/d", $"\"{registryValue}\" --tray", "/f");
        if (res.ProcessFinishedSuccessfully)
            _logger.LogInformation("Registry value added/updated");
        else
            _logger.LogError("Failed to add/update registry value");
        return res.ProcessFinishedSuccessfully;
    }

    public async Task<bool> RemoveRegistryValue(string pathToRegistry, string registryName)
    {
        // /f deletes without asking for confirmation.
        var res = await ExecuteCommandAsProcess("delete", $"HKCU\\{pathToRegistry}", "/v", registryName, "/f");
        if (res.ProcessFinishedSuccessfully)
            _logger.LogInformation("Registry value removed");
        else
            _logger.LogError("Failed to delete registry value");

        return res.ProcessFinishedSuccessfully;
    }

    public async Task<bool> RegistryValueExists(string pathToRegistry, string registryName)
    {
        var res = await ExecuteCommandAsProcess("query", "HKCU\\" + pathToRegistry, "/v", registryName);
        // Presence is judged by the name appearing in reg.exe output; if the process failed, the
        // output is empty and the result is false.
        return res.ProcessOutput.Contains(registryName);
    }

    /// <summary>
    /// The flag passed to ProcessResult records that reg.exe started and its output was read;
    /// reg.exe's exit code is not consulted.
    /// </summary>
    private static async Task<ProcessResult> ExecuteCommandAsProcess(params string[] arguments)
    {
        string result = string.Empty;
        try
        {
            var process = new ProcessStartInfo
            {
                FileName = CommandExecutionEnvironmentProvider,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            foreach (var argument in arguments)
                process.ArgumentList.Add(argument ?? string.Empty);

            using var p = Process.Start(process) ?? throw new InvalidProgramException("Process did not start");

            // Reading all of standard output before waiting avoids a deadlock when the child fills
            // the redirected pipe and blocks.
            result = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }
        catch (Exception)
        {
            // Silent catch
            return await Task.FromResult(new ProcessResult(false, ""));
        }
        return await Task.FromResult(new ProcessResult(true, result));
    }
}
