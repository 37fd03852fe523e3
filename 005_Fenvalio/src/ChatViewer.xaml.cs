/*
 * Shows a chat as a vertical stack of markdown boxes and sends new user messages, together with a
 * context document, to a prompt model. Typing in ChatInput enables the send button and refreshes a
 * cost estimate from a dry ProcessChat call. Ctrl+Return or the send button runs the real call on
 * a pool thread. The reply is appended and the history is passed to the save callback. Scrolling
 * is animated through a dependency property. A flag re-scrolls to the newest box after the layout
 * changes.
 */
using Syncfusion.Windows.Controls.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Fenvalio.BasicControls;
using Fenvalio.Icons;
using Fenvalio.Properties;
using Fenvalio.Helper;
using ChatCmd;
using IndexCommons.Indexer.ChatHelper;
using IndexCommons.Models;
using Chat = ChatCmd.Chat;



namespace Fenvalio
{
    public partial class ChatViewer : UserControl
    {
        /// <summary>
        /// Holds the messages sent to the model. SendMessage and DeleteMessages change it, and the
        /// save callback receives this same instance.
        /// </summary>
        private ChatHistory ChatHistory { get; set; } = new();
        /// <summary>
        /// Context text passed to every ProcessChat call, both the estimate and the real send.
        /// </summary>
        private string Document { get; set; } = string.Empty;
        /// <summary>
        /// While true, each LayoutUpdated pass tries to scroll to the last box. EnsureVisible sets
        /// it, and a successful scroll clears it.
        /// </summary>
        private bool UpdateScrollPosOnNextLayoutChange { get; set; } = true;
        private ChatCmd.IPrompt ChatModel { get; set; } = null;


        /// <summary>
        /// SendMessage and DeleteMessages invoke this directly, so the three-argument SetModel must
        /// run before either of them.
        /// </summary>
        private Action<ChatHistory> SaveChat { get; set; } = null;
        /// <summary>
        /// Box size handed to MarkDownBox.SetData for new boxes; SetFontSize updates it.
        /// </summary>
        private double DefaultBoxSize { get; set; } = 32;


        public ChatViewer()
        {
            Logger.Debug("ChatViewer:ChatViewer:Init");
            InitializeComponent();
            Logger.Debug("ChatViewer:ChatViewer:Initialized");

            ChatTitle.Content = Fenvalio.Properties.Resources.Resources_ChatTitle;
            ChatListBoxScrollViewer.PreviewMouseWheel += MetadataListBoxScrollViewer_PreviewMouseWheel;

            Logger.Debug("ChatViewer:ChatViewer:Done");

            ChatStackPanel.LayoutUpdated += ChatStackPanel_LayoutUpdated;

            SetKeyBindings(ChatInput);
            SetKeyBindings(this);
        }

        private void ChatStackPanel_LayoutUpdated(object sender, EventArgs e)
        {
            if (UpdateScrollPosOnNextLayoutChange)
            {
                UpdateScrollPositionToLastElement();
            }
        }

        /// <summary>
        /// Hidden, rather than Collapsed, keeps the icon's layout space, so the header does not
        /// shift when the chat empties.
        /// </summary>
        private void UpdateTrashcanSymbol()
        {
            if (ChatHistory.Items.Count > 0)
            {
                DeleteChatIcon.Visibility = Visibility.Visible;
                DeleteChat.IsEnabled = true;
            }
            else
            {
                DeleteChatIcon.Visibility = Visibility.Hidden;
                DeleteChat.IsEnabled = false;
            }
        }

        /// <summary>
        /// Scrolls so the last box's top is at the viewport top. The running total minus the last
        /// height gives that offset: heights 100, 200 and 150 give 450 - 150 = 300. If the last box
        /// still has zero height because it is not measured yet, the flag stays set and the next
        /// layout pass retries. An empty panel just clears the flag. The body is dispatched back
        /// from a pool thread, so it runs outside the handler that called it.
        /// </summary>
        private void UpdateScrollPositionToLastElement()
        {
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (ChatStackPanel.Children.Count > 0)
                    {
                        double scroll = 0;
                        double lastHeight = 0;
                        foreach (var child in ChatStackPanel.Children)
                        {
                            if (child is Grid grid)
                            {
                                scroll += grid.ActualHeight;
                                lastHeight = grid.ActualHeight;
                            }
                        }

                        if (lastHeight > 0)
                        {
                            ChatListBoxScrollViewer.ScrollToVerticalOffset(scroll - lastHeight);
                            UpdateScrollPosOnNextLayoutChange = false;
                        }
                    }
                    else
                    {
                        UpdateScrollPosOnNextLayoutChange = false;
                    }
                });

            });
        }
        /// <summary>
        /// Prepares the viewer for a new chat: clears the shown boxes and the input and stores the
        /// save callback. It does not replace ChatHistory; that needs SetChatHistory.
        /// </summary>
        public void SetModel(ChatCmd.IPrompt model, Action<ChatHistory> saveChat, bool useAI)
        {
            ChatModel = model;
            ModelName.Text = model.Model.DisplayName;
            SaveChat = saveChat;
            ChatStackPanel.Children.Clear();
            ChatInput.Document.Blocks.Clear();
            ShowHideChatInputPanel(useAI);
            EstimatedCostsPanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Switches the model for the current chat. Rerunning the text-changed handler recalculates
        /// the send-button state and the cost estimate for the new model.
        /// </summary>
        public void SetModel(ChatCmd.IPrompt model, bool useAI)
        {
            ChatModel = model;
            ModelName.Text = model.Model.DisplayName;
            SendChat_TextInput(null,null);
            ShowHideChatInputPanel(useAI);
        }
        public void ShowHideChatInputPanel(bool useAI)
        {
            ChatInputGrid.Visibility = useAI ? Visibility.Visible : Visibility.Collapsed;
            EstimatedCostsPanel.Visibility = useAI ? Visibility.Visible : Visibility.Collapsed;
        }
  
       
        private MarkDownBox MarkDown { get; set; }
        public void SetDocument(string document)
        {
            Document = document;
        }

        /// <summary>
        /// Copies from the first box, in display order, that has a selection, then stops. Each
        /// panel child is cast to Grid.
        /// </summary>
        public void CopySelectedTextToClipboard()
        {
            foreach (Grid child in ChatStackPanel.Children)
            {
                foreach (var c in child.Children)
                {
                    if (c is MarkDownBox box)
                    {
                        if (box.HasSelection())
                        {
                            box.CopySelectedTextToClipboard();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the stack from the given history. Assistant items get the full-width layout,
        /// and setting the flag makes the next layout pass scroll to the newest box.
        /// </summary>
        public void SetChatHistory(ChatHistory history)
        {
            ChatHistory = history;
            ChatStackPanel.Children.Clear();
            foreach (var item in history.Items)
            {
                var grid = CreateChatBox(item.Text, item.Type == TextType.Assistant);
                EnsureVisible();
                ChatStackPanel.Children.Add(grid);
            }

            UpdateTrashcanSymbol();
        }

        public void SetActiveTab()
        {
            UpdateScrollPositionToLastElement();
            ChatInput.Focus();
        }
        /// <summary>
        /// ScrollViewer.VerticalOffset is read-only and cannot be animated. This property can, and
        /// its change callback forwards each animated value to ScrollToVerticalOffset.
        /// </summary>
        internal static readonly DependencyProperty VerticalScrollOffsetProperty = DependencyProperty.Register(
    "VerticalScrollOffset", typeof(double), typeof(ChatViewer), new PropertyMetadata(0.0, OnVerticalScrollOffsetChanged));
        private static void OnVerticalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = (ChatViewer)d;
            scrollViewer.ChatListBoxScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Replaces the default wheel scroll with a 0.3 s linear animation to VerticalOffset minus
        /// three times Delta. A notch down (Delta -120) moves 360 units further down.
        /// BeginAnimation replaces a running animation, and the new one starts from the current
        /// offset.
        /// </summary>
        private void MetadataListBoxScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            var animation = new DoubleAnimationUsingKeyFrames
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.3)),
                KeyFrames = new DoubleKeyFrameCollection
    {
        new LinearDoubleKeyFrame(scrollViewer.VerticalOffset, KeyTime.FromPercent(0.0)),
        new LinearDoubleKeyFrame(scrollViewer.VerticalOffset - 3 * e.Delta, KeyTime.FromPercent(1.0))
    }
            };
            BeginAnimation(VerticalScrollOffsetProperty, animation);
            // Marking the event handled stops the ScrollViewer from also doing its own instant
            // scroll.
            e.Handled = true;

        }
        /// <summary>
        /// Assistant boxes get columns 1* and 0* and sit in column 0, so they use the full width on
        /// a transparent background. User boxes get 0.3* and 0.7* and sit in column 1, which gives
        /// the right 70% with a light grey background.
        /// </summary>
        private Grid CreateChatBox(string markdown, bool assistent)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(assistent ? 1 : 0.3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(assistent ? 0 : 0.7, GridUnitType.Star) });
            var markDown = new MarkDownBox();
            markDown.SetData(markdown, ChatListBoxScrollViewer, DefaultBoxSize);
            var color = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            markDown.BackgroundColor = assistent ? Brushes.Transparent : color;

            markDown.Margin = new Thickness(20);
            markDown.CopyToClipboardComplete += MarkDown_CopyToClipboardComplete;
            Grid.SetColumn(markDown, assistent ? 0 : 1);
            grid.Children.Add(markDown);
            return grid;
        }

        /// <summary>
        /// Waits 100 ms on a pool thread, then shows the copy marker at Render priority on the UI
        /// thread.
        /// </summary>
        private void MarkDown_CopyToClipboardComplete(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                Thread.Sleep(100);
                Dispatcher.Invoke(() =>
                {
                    Marker.FlashCopyDoneMarker(null);
                }, System.Windows.Threading.DispatcherPriority.Render);
            });


        }

        /// <summary>
        /// Resizes existing boxes and stores the box size for new ones. ChatInput is limited to
        /// between one and nine font heights, with line height half the font size. A font size of
        /// 14 gives MinHeight 14, MaxHeight 126 and LineHeight 7.
        /// </summary>
        public void SetFontSize(double boxSize, double fontSize)
        {
            DefaultBoxSize = boxSize;
            foreach (var element in ChatStackPanel.Children)
            {
                if (element is Grid grid)
                {
                    foreach (var e in grid.Children)
                    {
                        if (e is MarkDownBox box)
                        {
                            box.SetFontSize(ChatListBoxScrollViewer, boxSize);
                        }
                    }
                }
            }

            ChatInput.MaxHeight = 9 * fontSize;
            ChatInput.MinHeight = fontSize;
            ChatInput.Document.LineHeight = 0.5 * fontSize;

        }

        private void SendMessage(object sender, RoutedEventArgs e)
        {
            TextRange markdownTextRange = new TextRange(ChatInput.Document.ContentStart, ChatInput.Document.ContentEnd);
            // The user message goes into the history before the call, so ProcessChat receives it
            // as part of the conversation.
            ChatHistory.AddMessage(markdownTextRange.Text, TextType.User);

            var chatBox1 = CreateChatBox(markdownTextRange.Text, false);
            EnsureVisible();
            UpdateTrashcanSymbol();
            ChatStackPanel.Children.Add(chatBox1);

            // Input stays disabled until the finally block re-enables it, which prevents a second
            // send while the call runs.
            ChatInput.IsEnabled = false;
            Task.Run(() =>
            {
                try
                {
                    // The final argument false makes this the real request; the returned price is
                    // not used here.
                    var (price, result) = Chat.ProcessChat(ChatModel, Document, ChatHistory.Items.ToArray(), false);
                    ChatHistory.AddMessage(result, TextType.Assistant);
                    // Saving happens on the pool thread before the UI is updated.
                    SaveChat(ChatHistory);
                    Dispatcher.Invoke(() =>
                    {
                        SendChat.IsEnabled = false;
                        var chatBox2 = CreateChatBox(result, true);
                        EnsureVisible();
                        ChatStackPanel.Children.Add(chatBox2);
                        UpdateTrashcanSymbol();
                    });
                   
                }
                catch (Exception ex)
                {
                    // The error text is shown as an assistant-style box but is not added to
                    // ChatHistory, so it is not saved.
                    Dispatcher.Invoke(() =>
                    {
                        var chatBox = CreateChatBox("Error: "+ex.Message, true);
                        ChatStackPanel.Children.Add(chatBox);
                        UpdateTrashcanSymbol();
                    });
                }
                finally
                {
                    // Runs after success or failure: clears the input, re-enables it and gives it
                    // focus.
                    Dispatcher.Invoke(() =>
                    {
                        ChatInput.Document.Blocks.Clear();
                        ChatInput.IsEnabled = true;
                        ChatInput.Focus();
                        UpdateTrashcanSymbol();
                    });
                }
            });
        }

        private void EnsureVisible()
        {
            UpdateScrollPosOnNextLayoutChange = true;
        }

        private void SetKeyBindings(UIElement element)
        {
            element.PreviewKeyDown += (sender, e) =>
            {
                // Ctrl+Return sends from either ChatInput or the whole control. The handler calls
                // SendMessage only when the SendChat button and ChatInput are both enabled.
                CheckKey(e, Key.Return, ModifierKeys.Control, () => { if (SendChat.IsEnabled && ChatInput.IsEnabled) SendMessage(null, null); });
            };
        }

        /// <summary>
        /// Runs the action only when the key and the exact modifier set match, so Ctrl+Shift+Return
        /// does not match. With specialHandling, the key is left to a focused text or password box;
        /// that flag defaults to false here.
        /// </summary>
        private void CheckKey(KeyEventArgs e, Key k, ModifierKeys mk, Action todo, bool specialHandling = false)
        {
            if (e.Key == k && Keyboard.Modifiers == mk)
            {
                if (specialHandling &&
                    (
                    Keyboard.FocusedElement is SfTextBoxExt ||
                        Keyboard.FocusedElement is TextBoxBase ||
                        Keyboard.FocusedElement is PasswordBox)
                    )
                {
                    e.Handled = false;
                    return;
                }
                e.Handled = true;
                todo();
                return;
            }
        }

        /// <summary>
        /// Send is enabled only when the trimmed text is longer than 3 characters: "hi  " trims to
        /// length 2 and stays disabled, while "hello" enables it. The cost estimate runs
        /// ProcessChat with true on a copy of the history plus the draft message, leaving
        /// ChatHistory unchanged. It runs synchronously on every text change.
        /// </summary>
        private void SendChat_TextInput(object sender, TextChangedEventArgs e)
        {
            TextRange markdownTextRange = new TextRange(ChatInput.Document.ContentStart, ChatInput.Document.ContentEnd);
            SendChat.IsEnabled = !string.IsNullOrEmpty(markdownTextRange.Text) && markdownTextRange.Text.Trim().Length > 3;
            SendChatIcon.IsEnabled = SendChat.IsEnabled;

            var list = ChatHistory.Items.ToList();
            list.Add(new ChatText { Text = markdownTextRange.Text.Trim(), Type = TextType.User });
            var (price, result) = Chat.ProcessChat(ChatModel, Document, list.ToArray(), true);
            EstimatedCosts.Inlines.Clear();
            EstimatedCosts.Inlines.AddRange(EstimateCosts.CreateCostInlines(price));
            EstimatedCostsPanel.Visibility = Visibility.Visible;
            UpdateTrashcanSymbol();
        }

        /// <summary>
        /// Clears both the shown boxes and the stored messages, then saves the now empty history
        /// through the callback.
        /// </summary>
        private void DeleteMessages(object sender, RoutedEventArgs e)
        {
            ChatStackPanel.Children.Clear();
            ChatHistory.Items.Clear();
            SaveChat(ChatHistory);
            UpdateTrashcanSymbol();
        }

    }
}
