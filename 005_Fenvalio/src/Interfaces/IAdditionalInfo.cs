namespace Fenvalio.Interfaces
{
    /// <summary>
    /// A combo box item that carries the text ComboBoxExt shows for it when selected, and the
    /// value it stands for.
    /// </summary>
    public interface IAdditionalInfo
    {
        string DisplayText { get; set; }
        object UserData { get; set; }
    }
}
