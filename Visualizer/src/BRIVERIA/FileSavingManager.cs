/*
 * Hands a saved file's path to the shared upload manager.
 */
namespace com.dormetro.windows.Visualizer.BRIVERIA
{
	class FileSavingManager
	{
		private FileSavingManager()
		{ }	

		public static void HandleSaveFile(string filePath)
		{			
			UploadManager.Shared.Upload(filePath);
		}
	}
}
