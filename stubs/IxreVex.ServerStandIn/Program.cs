// Stand-in for the file-sync server that the client talks to and that can't be had here: the client
// gateway (https://clientgateway.<domain>), the file cache (https://filecache01.<domain>) and the
// sign-in authority (OIDC discovery, signing keys and the token endpoint with refresh). It keeps
// users, companies, devices, shares, files with their content, locks and links in memory
// (ServerState) and answers from that state, so what one call changes the next one sees.
// The tests host it in-process (TestServer); `dotnet run` serves it on ASPNETCORE_URLS.
IxreVex.ServerStandIn.StandIn.Build(args).Run();
