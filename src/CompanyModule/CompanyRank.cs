/*
 * Rank definition from game config: a number, a display name and permissions that stay off unless
 * the config grants them.
 */
namespace CompanyModule
{
    public class CompanyRank
    {
        internal string _name;
        internal int _rank;
        
        internal bool _canKick = false;
        internal bool _canPromote = false;
        internal bool _canDemote = false;
        internal bool _canInvite = false;
        internal bool _canAcceptInvite = false;
        internal bool _canChangeSettings = false;
    }
}
