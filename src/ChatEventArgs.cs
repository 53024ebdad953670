/*
 * Event arguments that pair a chat message with its chat type.
 */
using System;

public class ChatEventArgs : EventArgs
{
    public ChatUI.ChatType Type { get; set; }
    public ChatMessageData Message { get; set; }
}
