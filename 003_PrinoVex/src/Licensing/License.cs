using System;
using System.IO;
using System.Threading.Tasks;
using PrinoVex.Core;
using PrinoVex.Helpers;
using Newtonsoft.Json;

namespace PrinoVex.Licensing;

internal class License
{
	private async Task<bool> SaveLicense(string license)
	{
		BrivevioSecurity brivevioSecurity = new BrivevioSecurity();
		StringEncryptionResponse data = brivevioSecurity.EncryptString(license, "STRING_ENCRYPTION_KEY_PLACEHOLDER");
		using MemoryStream encryptIn = new MemoryStream();
		using StreamWriter sw = new StreamWriter(encryptIn);
		sw.Write(data.Data);
		sw.Flush();
		// Flush pushes the buffered text into the stream, and rewinding lets EncryptFile read it
		// from the start.
		encryptIn.Seek(0, SeekOrigin.Begin);
		string intermediate = JsonConvert.SerializeObject(data);
		using (StreamWriter sw2 = new StreamWriter(Path.Combine(Engine.GetBrivevioPath, "License.dec")))
		{
			sw2.Write(intermediate);
			sw2.Flush();
		}
		FileEncryptionResponse encryptOut = await brivevioSecurity.EncryptStreamToFileAsync(encryptIn, Path.Combine(Engine.GetBrivevioPath, "License.enc"), "FILE_ENCRYPTION_KEY_PLACEHOLDER");
		// Keeps only the name relative to the licence folder. For a folder path of 10 characters,
		// the first 11 are dropped, which also removes the separator.
		encryptOut.FileName = encryptOut.FileName.Substring(Engine.GetBrivevioPath.Length + 1);
		string output = JsonConvert.SerializeObject(encryptOut);
		using StreamWriter sw3 = new StreamWriter(Path.Combine(Engine.GetBrivevioPath, "License.key"));
		sw3.Write(output);
		sw3.Flush();
		return true;
	}

	public async Task<bool> IsValid()
	{
		string key = await BrivevioCrypto.GetLicenseKey();
		// CompareTo uses the current culture's comparison, so a zero result means equal under that
		// culture.
		return key.CompareTo("LICENSE_KEY_PLACEHOLDER") == 0;
	}

	public string GetKey()
	{
		// Blocks the calling thread until the key is read.
		return BrivevioCrypto.GetLicenseKey().Result;
	}
}
