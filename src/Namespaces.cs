// Namespaces named by a using and nothing else; an empty block is enough for the using to resolve.
namespace PropHunt.Api { }
namespace Rewards { }
namespace SocialNetworks { }
