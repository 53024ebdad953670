/*
 * Plain container for one chat message: its sender, its text and the sender's category.
 */
using System;

public class ChatMessageData
{
	public enum MessageType
	{
		Admin = 0,
		Moderator,
		Normal,
		Mine,
	}

	public string Sender;
	public string Message;
	public MessageType Type;

	public ChatMessageData()
	{
	}
}
