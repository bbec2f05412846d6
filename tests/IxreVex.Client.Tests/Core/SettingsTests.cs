using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Core.Controls.Commands.DriveName;
using IxreVex.Client.Core.Controls.Commands.FileMessages;
using IxreVex.Client.Core.Controls.Commands.LogFilesCompression;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.Infrastructure.Services;
using IxreVex.Client.WinUI.Services;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.IO.Compression;

namespace IxreVex.Client.Tests.Core;

public class SettingsTests
{
    private readonly IMediator _mediator = TestServices.Mediator;

    [Fact]
    public async Task Settings_changed_on_the_settings_page_are_read_back_and_kept_for_the_next_start()
    {
        Assert.True(await _mediator.Send(new SetDriveNameCommand("Work drive")));
        Assert.True(await _mediator.Send(new SetKeepPeriodCommand("5")));
        Assert.True(await _mediator.Send(new SetFileMessagesDisabledCommand(true)));
        // A blank drive name is refused and the name stays.
        Assert.False(await _mediator.Send(new SetDriveNameCommand(" ")));

        Assert.Equal("Work drive", await _mediator.Send(new GetDriveNameQuery()));
        Assert.Equal("5", await _mediator.Send(new GetKeepPeriodQuery()));
        Assert.True(await _mediator.Send(new GetFileMessagesDisabledQuery()));

        // The next start reads them from the settings file.
        var settingsFile = ActivatorUtilities.CreateInstance<AppSettingsService>(TestServices.Provider);
        var driveName = new DriveNameHandleService(settingsFile);
        var keepPeriod = new KeepPeriodHandleService(settingsFile);
        await driveName.InitializeDriveNameAsync();
        await keepPeriod.InitializeKeepPeriodAsync();
        Assert.Equal(("Work drive", "5"), (driveName.DriveName, keepPeriod.KeepPeriodAsString));
    }

    [Fact]
    public async Task Export_logs_zips_the_file_the_log_sink_writes()
    {
        // The sink's file as App.AddLoggerService places it: appsettings.json's path under the app folder's Logs.
        var appSettings = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        var logFile = Path.Combine(FilePaths.GetLocalUserApplicatonFolderPath(), "Logs",
            appSettings["Serilog:WriteTo:0:Args:configureLogger:WriteTo:0:Args:path"]!.Replace("-.log", "-20261213.log"));
        Directory.CreateDirectory(Path.GetDirectoryName(logFile)!);
        File.WriteAllText(logFile, "a log line");
        var target = Directory.CreateDirectory(Path.Combine(TestEnvironment.AppFolder, "export-" + Guid.NewGuid().ToString("N"))).FullName;

        Assert.Equal(target, await _mediator.Send(new CreateZipFileFromLogsCommand { CompressedFilePath = target }));

        using var zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(target, "*.zip")));
        Assert.Equal("a log line", new StreamReader(Assert.Single(zip.Entries, e => e.Name == Path.GetFileName(logFile)).Open()).ReadToEnd());
    }
}
