/*
 * One conversation turn: its text and a type telling who wrote it.
 */
using System;

namespace ChatCmd;

public class ChatText
{
	public string Text { get; set; }
	public TextType Type { get; set; }
}
