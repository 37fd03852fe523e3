namespace ChatCmd;

/// <summary>
/// Author of a chat element; AI and Assistant are one value.
/// </summary>
public enum ChatPerson { System, User, Assistant, AI = Assistant }

/// <summary>
/// Author of an earlier chat turn as stored in a chat history.
/// </summary>
public enum TextType { User, Assistant }
