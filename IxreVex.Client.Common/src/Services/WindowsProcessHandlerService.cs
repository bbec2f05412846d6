/*
 * Ends running processes with any of four listed names whose command line contains a given path.
 * Each command line is read through a WMI query on Win32_Process. A failed query or a failed kill
 * is logged, and the loop moves on.
 */
using System.Diagnostics;
using System.Management;

using Microsoft.Extensions.Logging;

using IxreVex.Client.Common.Interfaces;

namespace IxreVex.Client.Common.Services;

public class WindowsProcessHandlerService : IWindowsProcessHandlerService
{
    private readonly ILogger<WindowsProcessHandlerService> _logger;

    public WindowsProcessHandlerService(ILogger<WindowsProcessHandlerService> logger)
    {
        _logger = logger;
    }

    private static readonly string[] OfficeProcesses = { "WINWORD", "EXCEL", "POWERPNT", "OUTLOOK" };

    public void KillActiveOfficeProcessWithOpenedFilePath(string filePath)
    {
        foreach (var name in OfficeProcesses)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                var cmdLine = GetCommandLine(process.Id);
                // Case-insensitive substring match, so C:\a\b.doc also matches a process opened on
                // C:\a\b.docx; a null command line is skipped.
                if (cmdLine != null && cmdLine.Contains(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // A kill that throws, for example when access is denied, is logged and
                        // skipped.
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Failed to kill process: " + ex.Message);
                    }
                }
            }
        }
    }

    private string GetCommandLine(int pid)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {pid}");
            foreach (var obj in searcher.Get().Cast<ManagementObject>())
            {
                // A ProcessId matches at most one row, so the first result is returned; no row or
                // a failed query gives null.
                return obj["CommandLine"]?.ToString();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Failed to get command line for PID {pid}: {ex.Message}");
        }

        return null;
    }
}
