namespace JalmeTra.Updater.Sdk;

/// <summary>
/// Представляет данные файла.
/// </summary>
public class FileData
{
	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="FileData"/>.
	/// </summary>
	/// <param name="fileName">Имя файла.</param>
	/// <param name="bytes">Байты, представляющие данные файла.</param>
	public FileData(string fileName, byte[] bytes)
	{
		// No checks are made here, so either value may be null.
		FileName = fileName;
		Bytes = bytes;
	}

	/// <summary>
	/// Получает имя файла.
	/// </summary>
	public string FileName { get; }

	/// <summary>
	/// Получает байты, представляющие данные файла.
	/// </summary>
	public byte[] Bytes { get; }
}
