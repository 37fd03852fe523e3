/*
 * Collects chat messages in the order they arrive. The constructor creates Items, and AddMessage
 * appends a ChatText with the given text and type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ChatCmd;

namespace IndexCommons.Models
{
    public class ChatHistory
    {
        public List<ChatText> Items { get; set; }

        public ChatHistory()
        {
            Items = new List<ChatText>();
        }

        public void AddMessage(string text, TextType type)
        {
            Items.Add(new ChatText{ Text = text, Type = type });
        }
    }
}
