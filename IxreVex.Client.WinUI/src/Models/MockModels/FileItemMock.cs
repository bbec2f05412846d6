/*
 * Plain data holder for one file entry: image, size text, date, name and retry text.
 */
namespace IxreVex.Client.WinUI.Models.MockModels
{
    public class FileItemMock
    {
        public string Image { get; set; }

        public string Size { get; set; }

        public DateTime Date { get; set; }

        public string Name { get; set; }

        public string Retry { get; set; }
    }
}
