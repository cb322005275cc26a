// Stands in for the maker's Core.Authentication package; sign-in is not rebuilt: the resolver answers the email it was given.
namespace Core.Authentication
{
    public interface ICurrentUserResolver
    {
        string CurrentUserEmail { get; }
    }

    public class StaticCurrentUserResolver : ICurrentUserResolver
    {
        public StaticCurrentUserResolver(string currentUserEmail) => CurrentUserEmail = currentUserEmail;

        public string CurrentUserEmail { get; }
    }
}
