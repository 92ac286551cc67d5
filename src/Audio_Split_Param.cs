/*
 * Holds a media file name and a selection flag as public fields.
 */
namespace Audio_Splitter
{
    public class Audio_Split_Param
    {
        public string mediaFileName;
        public bool checkBoxSelectmedia;
    }
}
