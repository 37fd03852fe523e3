namespace Fenvalio
{
    // Handlers for the event arguments in RoutedEvents.cs.
    public delegate void TextModifiedEventHandler(object sender, TextModifiedEventArgs e);

    public delegate void PageNumberEventHandler(object sender, PageNumberEventArgs e);

    public delegate void SimilarityEventHandler(object sender, SimilarityEventArgs e);

    public delegate void SummaryChatEventHandler(object sender, SummaryChatEventArgs e);
}
