// Stand-in for the app's backend API server: starts the server that ServerHost.cs builds.
// Usage: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
Server.ServerHost.Create(args).Run();
