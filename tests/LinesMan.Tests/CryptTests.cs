/*
 * Checks that Crypt.Decrypt undoes Crypt.Encrypt on a sample string whose sealed form differs, and
 * that text which is not Base64 decrypts to an empty string.
 */
using CalviBex.Crypt;
using Xunit;

public class CryptTests
{
    [Fact]
    public void DecryptGivesBackWhatEncryptMade()
    {
        string sealed_ = Crypt.Encrypt("NowTime:123456");
        Assert.NotEqual("NowTime:123456", sealed_);
        Assert.Equal("NowTime:123456", Crypt.Decrypt(sealed_));
    }

    [Fact]
    public void DecryptOfTextThatIsNotBase64IsEmpty()
    {
        Assert.Equal("", Crypt.Decrypt("not base64!"));
    }
}
