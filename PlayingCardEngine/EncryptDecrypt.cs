/*
 * Encrypts and decrypts whole files with DES, using a key passed around as a string. Each key
 * character becomes one byte through Latin-1, and the same bytes serve as both key and IV, so a
 * string from GenerateKey converts back to the same bytes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PlayingCardEngine;

public static class EncryptDecrypt
{
    public static string GenerateKey()
    {
        using DES cryptoDes = DES.Create();

        // Latin-1 maps each byte to one character and back, so the random key survives the round
        // trip through a string.
        return Encoding.Latin1.GetString(cryptoDes.Key);
    }

    public static void EncryptFile(string sInputFilename, string sOutputFilename, string sKey)
    {
        using FileStream fileStreamInput = new(sInputFilename, FileMode.Open, FileAccess.Read);
        using FileStream fileStreamOutput = new(sOutputFilename, FileMode.Create, FileAccess.Write);
        using DES cryptoDes = DES.Create();
        cryptoDes.Key = Encoding.Latin1.GetBytes(sKey);
        cryptoDes.IV = Encoding.Latin1.GetBytes(sKey);

        using CryptoStream cryptoStream = new(fileStreamOutput, cryptoDes.CreateEncryptor(), CryptoStreamMode.Write);

        // The whole input is read into memory. The CryptoStream is disposed before the output
        // stream, which writes the final padded block.
        byte[] bytearrayinput = new byte[fileStreamInput.Length];
        fileStreamInput.Read(bytearrayinput, 0, bytearrayinput.Length);
        cryptoStream.Write(bytearrayinput, 0, bytearrayinput.Length);
    }

    public static void DecryptFile(string sInputFilename, string sOutputFilename, string sKey)
    {
        using DES cryptoDes = DES.Create();
        cryptoDes.Key = Encoding.Latin1.GetBytes(sKey);
        cryptoDes.IV = Encoding.Latin1.GetBytes(sKey);

        using FileStream fileStreamInput = new(sInputFilename, FileMode.Open, FileAccess.Read);
        using CryptoStream cryptoStreamDecr = new(fileStreamInput, cryptoDes.CreateDecryptor(), CryptoStreamMode.Read);

        using FileStream fileStreamOutput = new(sOutputFilename, FileMode.Create, FileAccess.Write);
        // Decrypted bytes are streamed straight into the output file.
        cryptoStreamDecr.CopyTo(fileStreamOutput);
    }
}
