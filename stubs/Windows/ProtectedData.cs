// Stands in for System.Security.Cryptography.ProtectedData (Windows DPAPI) on non-Windows builds.
// AES-GCM with a random 256-bit key kept in a 0600 file under the user's config folder
// (~/.config/Fenvalio/protect.key); the entropy is bound in as associated data, so a wrong
// entropy or altered bytes fail with a CryptographicException as DPAPI does. The scope is not
// told apart: both scopes use this key. DataProtectionScope comes from the referenced package.
// Same full name as the framework type, so it wins (CS0436).
namespace System.Security.Cryptography;

internal static class ProtectedData
{
    private const int NonceSize = 12, TagSize = 16;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(userData);
        var result = new byte[NonceSize + TagSize + userData.Length];
        var nonce = result.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(Key(), TagSize);
        aes.Encrypt(nonce, userData, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize), optionalEntropy);
        return result;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        if (encryptedData.Length < NonceSize + TagSize) throw new CryptographicException("The data is invalid.");
        var result = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(Key(), TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize), result, optionalEntropy);
        return result;
    }

    private static byte[] Key()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Fenvalio");
        var file = Path.Combine(folder, "protect.key");
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(folder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var temp = file + "." + Guid.NewGuid().ToString("N");
            File.WriteAllBytes(temp, []);
            File.SetUnixFileMode(temp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.WriteAllBytes(temp, RandomNumberGenerator.GetBytes(32));
            // Another process may have made the key meanwhile: keep the first one.
            try { File.Move(temp, file, false); } catch (IOException) { File.Delete(temp); }
        }
        var key = File.ReadAllBytes(file);
        if (key.Length != 32) throw new CryptographicException("The protection key file is damaged: " + file);
        return key;
    }
}
