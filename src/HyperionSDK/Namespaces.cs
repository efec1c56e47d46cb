// Namespaces that PaymentApi.cs and LeaderboardUiControllerFacebook.cs import; none of their types is used by this game.
namespace HyperionApi.Configuration { }
namespace HyperionApi.Storage { }
