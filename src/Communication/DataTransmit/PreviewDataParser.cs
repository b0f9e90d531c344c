/*
 * Gathers a fixed number of characters of preview image data and hands the whole set to DataReady,
 * with the image area size and border flag given to Init. Init must run first, because it creates
 * the buffer; ProcessChar reports Ok for each character and ResponseOk, returning true, on the
 * character that completes the count.
 */
using System.Collections.Generic;

namespace Evdenia.Communication.DataTransmit
{
    class PreviewDataParser
    {
        public delegate void DataReadyEventHandler(List<char> data, int width, int height, bool paintBorders);
        public event DataReadyEventHandler DataReady;

        private List<char> _buffer;

        private int _imageAreaHeight;
        private int _imageAreaWidth;
        private bool _paintBorders;
        private int _totalSize;

        public void Init(int totalSize, bool paintBorders, int imageAreaWidth, int imageAreaHeight)
        {
            _buffer = new List<char>();
            _totalSize = totalSize;
            _paintBorders = paintBorders;
            _imageAreaWidth = imageAreaWidth;
            _imageAreaHeight = imageAreaHeight;
        }

        public bool ProcessChar(char ch, out SequencesParser.ProcessStatus status)
        {
            status = SequencesParser.ProcessStatus.Ok;
            _buffer.Add(ch);
            // The count is compared for equality, so it fires once; a total of 0 is never reached,
            // since the list already holds one character here.
            if (_buffer.Count == _totalSize)
            {
                DataReady?.Invoke(_buffer, _imageAreaWidth, _imageAreaHeight, _paintBorders);
                status = SequencesParser.ProcessStatus.ResponseOk;
                return true;
            }
            return false;
        }
    }
}
