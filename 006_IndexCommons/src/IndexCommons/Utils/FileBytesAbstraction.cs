namespace IndexCommons.Utils;

/// <summary>
/// Lets TagLib read metadata from memory or from an existing stream instead of a path.
/// </summary>
public class FileBytesAbstraction : TagLib.File.IFileAbstraction {
    #region Constructors

    /// <summary>
    ///     Constructs and initializes a new instance using a specified
    ///     array of bytes and id.
    /// </summary>
    /// <param name="name">
    ///     A <see cref="string" /> object containing the name of the
    ///     file to use when identifying guessing the file type.
    /// </param>
    /// <param name="bytes">
    ///     A <see cref="byte[]" /> containing the contents of the file.
    /// </param>
    public FileBytesAbstraction(string name, byte[] bytes) {
        Name = name;
        // Read and write share one stream object, so writes change what later reads see.
        var stream = new MemoryStream(bytes);
        ReadStream = stream;
        WriteStream = stream;
    }

    /// <summary>
    /// The caller's stream is used directly, not copied, and its position is shared with TagLib.
    /// </summary>
    public FileBytesAbstraction(string name, Stream stream) {
        Name = name;
        ReadStream = stream;
        WriteStream = stream;
    }

    #endregion
    /// <summary>
    /// Disposing here closes the stream for both ReadStream and WriteStream. For the stream
    /// constructor, that includes the caller's stream.
    /// </summary>
    public void CloseStream (Stream stream)
    {
        stream.Dispose ();
    }
	
    #region Public Properties

    /// <summary>
    ///     Gets the name of the file represented by the current
    ///     instance.
    /// </summary>
    /// <value>
    ///     A <see cref="string" /> containing the name of the
    ///     file represented by the current instance.
    /// </value>
    public string Name { get; private set; }

    /// <summary>
    ///     Gets a readable stream for the file represented by the
    ///     current instance.
    /// </summary>
    /// <value>
    ///     A <see cref="Stream" /> object for the file represented
    ///     by the current instance.
    /// </value>
    public Stream ReadStream { get; private set; }

    /// <summary>
    ///     Gets a writeable stream for the file represented by the
    ///     current instance.
    /// </summary>
    /// <value>
    ///     A <see cref="Stream" /> object for the file represented
    ///     by the current instance.
    /// </value>
    public Stream WriteStream { get; private set; }
    #endregion
}
