/*
 * Response payloads for loading and saving a user's game data: loading returns the stored user
 * record and a session identifier, and saving returns a result and timestamp.
 */
namespace Talvirio.Api.Responses
{
	public struct RocketUserLoadResponse : ITalvirioResponse
	{
		public struct UserData
		{
			public string ObjectId { get; set; }
			public string GameData { get; set; }
		}
		public UserData User { get; set; }
		public string SessionIdentifier { get; set; }
	}
	
	public struct RocketUserSaveResponse : ITalvirioResponse
	{
		public System.DateTime UpdatedAt { get; set; }
		public string Result { get; set; }
	}
}
