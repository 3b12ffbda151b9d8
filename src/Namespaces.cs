/*
 * The game's own namespaces that some scripts import but that hold nothing those scripts use
 * (their types were removed or never written). Declared so the imports resolve.
 */
namespace Tier { }
namespace AI { }
namespace UI.Stage.Data { }
namespace HUD { }
namespace ProfileModule { }
namespace Mow.Battle { }
namespace Mow.Logic { }
namespace SocialModule { }
namespace Unity { }
namespace BasicModule { }
namespace Tactics.Waypoints { }
namespace DalmeVia.Framework.Core { }
namespace Dream { }
namespace Raid.Events { }
namespace CardCollectionModule { }
namespace MatchController { }
namespace MaterialNamespace { }
namespace Multicast { }
namespace NetworkRequestModule { }
namespace NextGen { }
namespace RENVAREX.Stats { }
namespace I2Extensions { }
namespace resources.scripts.User { }
namespace Utils { }
namespace Assets.Scripts.Models { }
