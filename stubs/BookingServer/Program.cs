// Stand-in for the One Booking web service. Start:
//   dotnet run --project stubs/BookingServer -- --urls http://127.0.0.1:5080 [--seed path/to/seed.json]
// In-process (tests): using var server = BookingServer.Server.Start("http://127.0.0.1:0"); then server.Url.
BookingServer.Server.Build(args).Run();
