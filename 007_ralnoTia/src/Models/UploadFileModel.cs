/*
 * Carries one file path string and nothing else.
 */
namespace ralnoTia.Models
{
    public class UploadFileModel
    {
        public string FilePath { get; set; }
    }
}
