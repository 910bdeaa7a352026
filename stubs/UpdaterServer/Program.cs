// Stand-in for the update server (not to be had): starts it with appsettings.json or --urls.
UpdaterServer.ServerApp.Build(args).Run();
