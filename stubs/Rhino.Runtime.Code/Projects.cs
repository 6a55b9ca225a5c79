// Stand-in for the scripting framework's project servers (Rhino.Runtime.Code.Projects); not the real framework.
using Rhino.Runtime.Code.Registry;

namespace Rhino.Runtime.Code.Projects;

/// <summary>Serves the projects of a platform.</summary>
public interface IProjectServer
{
  string Id { get; }
}

/// <summary>Registered project servers, unique by <see cref="IProjectServer.Id"/>.</summary>
public sealed class ProjectServerRegistry() : RegistryBase<IProjectServer>(s => s.Id)
{
  /// <summary>Adds the server; false when a server with the same id is already there.</summary>
  public bool Register(IProjectServer server) => Add(server);
}
