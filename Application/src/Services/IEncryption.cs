/*
 * Contract for string and byte encryption. Every operation has a form that takes an explicit key,
 * and the string operations also have a form without one.
 */
namespace Application.Services
{
    public interface IEncryption
    {
        string EncryptString(string text);
        string EncryptString(string input, string key);
        string DecryptString(string cipherText);
        string DecryptString(string encryptedData, string key);
        byte[] EncryptData(byte[] inputData, string key);
        byte[] DecryptData(byte[] encryptedData, string key);
    }
}
