// Stand-in for the Firebase app core (Firebase namespace): the scripts only start it and read its
// status, so the dependency check always reports Available and there is one default app.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        private FirebaseApp(string name) { Name = name; }

        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp("default");

        public string Name { get; }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);

        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
    }

    /// <summary>A failed Firebase call; for auth calls ErrorCode is an (int)Firebase.Auth.AuthError.</summary>
    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }
    }
}
