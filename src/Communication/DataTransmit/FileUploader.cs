/*
 * Sends a file to the remote side in raw byte blocks, driven by single-character acknowledgements.
 * Init opens the file, converts the base64 block size into a byte count and shows an upload
 * progress form. Each '1' passed to ProcessChar advances progress by the last block, checks for
 * cancel and reads the next block, handing it out through ResponseReady. Any other character, a
 * read failure or a cancel ends the transfer through HandleInterruption, and EndTransmit closes
 * the file and form and re-enables main window events.
 */
using System.IO;
using Evdenia.Properties;
using Evdenia.Utils;
using System.Windows.Forms;
using System;

namespace Evdenia.Communication.DataTransmit
{
    class FileUploader : IDisposable
    {
        public delegate void ResponseReadyEventHandler(SequencesParser.ProcessStatus currentStatus, byte[] buffer = null);
        public event ResponseReadyEventHandler ResponseReady;

        private int _blockSize;
        private int _bytesLeft;
        private FileStream _fileStream;
        private byte[] _buffer;
        private DataTransmitProgressBar _dataTransmitProgressBar;
        private bool _disposedValue;
        /// <summary>
        /// The first '1' only asks for data, so it must not count a block as sent.
        /// </summary>
        private bool _firstBlock;

        public void Dispose() => Dispose(true);

        public bool Init(string fileName, int block, out int bytesLeft)
        {

            MainWindow parentForm = ((MainWindow)(WindowsFormsUtils.GetMainForm()));
            try
            {
                var info = new FileInfo(fileName);
                // The out value is the file length, 0 for an empty file, or -1 when the file could
                // not be read.
                bytesLeft = _bytesLeft = System.Convert.ToInt32(info.Length);
                if (_bytesLeft > 0)
                {
                    // Turns a base64 character budget into raw bytes: 4000 characters allow 3000
                    // bytes per block.
                    _blockSize = block / 4 * 3;
                    _fileStream = File.OpenRead(fileName);
                    _dataTransmitProgressBar = new DataTransmitProgressBar(Strings.Uploading___, true);
                    _dataTransmitProgressBar.SetTotal(_bytesLeft);
                    _dataTransmitProgressBar.StartProgress(parentForm);
                    parentForm.SetSuppressEvents(true);
                    _firstBlock = true;
                }
                else
                {
                    // An empty file ends at once without raising ResponseReady; no progress form
                    // exists in this case.
                    HandleInterruption(false);
                    return false;
                }
            }
            catch (Exception exc) when (exc is IOException || exc is ArgumentException || exc is UnauthorizedAccessException || exc is NotSupportedException)
            {
                bytesLeft = -1;
                HandleInterruption(false);
                return false;
            }

            return true;
        }

        public bool ProcessChar(char ch)
        {
            // '1' is the remote side's go-ahead; any other character counts as an error.
            if (ch == '1')
            {
                // For a 7000-byte file with 3000-byte blocks, blocks of 3000, 3000 and 1000 leave
                // 4000, 1000 and -2000, so the fourth '1' lands here.
                if (_bytesLeft <= 0)
                {
                    _dataTransmitProgressBar.SetStatus(Strings.Finished_);
                    _dataTransmitProgressBar.DoProgressStep(_buffer.Length);
                    EndTransmit();
                    return true;
                }
                else
                {
                    if (!_firstBlock)
                        _dataTransmitProgressBar.DoProgressStep(_buffer.Length);
                    _firstBlock = false;
                    if (_dataTransmitProgressBar.CanceledByUser)
                    {
                        _dataTransmitProgressBar.SetStatus(Strings.Canceled_);
                        // A cancel returns false, as does sending a block; finishing or an error
                        // returns true.
                        HandleInterruption(true, SequencesParser.ProcessStatus.ResponseStorno);
                        return false;
                    }
                    // The last block is cut to what remains so it is never read past the end of
                    // the file.
                    if (LoadFileBlockToBuffer(_bytesLeft > _blockSize ? _blockSize : _bytesLeft, out _buffer))
                    {
                        // The full block size is subtracted even for a short last block, so the
                        // count can go negative; the check above uses <= 0 for that reason.
                        _bytesLeft -= _blockSize;
                        ResponseReady?.Invoke(SequencesParser.ProcessStatus.ResponseOk, _buffer);
                        return false;
                    }
                    else
                    {
                        HandleInterruption(true, SequencesParser.ProcessStatus.ResponseError);
                    }
                }
            }
            else
            {
                HandleInterruption(true, SequencesParser.ProcessStatus.ResponseError);
            }
            return true;
        }

        private bool LoadFileBlockToBuffer(int size, out byte[] buffer)
        {
            buffer = new byte[size];
            try
            {
                _fileStream.Read(buffer, 0, size);
                // Gives false only for a zero-length request; read errors give false through the
                // catch.
                return buffer.Length != 0;
            }
            catch (Exception exc) when (exc is IOException || exc is ArgumentException || exc is ObjectDisposedException)
            {
                return false;
            }
        }

        private void HandleInterruption(bool generateResponse, SequencesParser.ProcessStatus status = SequencesParser.ProcessStatus.Ok)
        {
            // EndTransmit returns at its first await, so ResponseReady is raised while the
            // progress form is still showing its last status.
            EndTransmit();
            if (generateResponse)
                ResponseReady?.Invoke(status);
        }

        private async void EndTransmit()
        {
            _fileStream?.Close();
            if(_dataTransmitProgressBar is not null)
                await _dataTransmitProgressBar?.DelayedClose();
            ((MainWindow)(WindowsFormsUtils.GetMainForm())).SetSuppressEvents(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _dataTransmitProgressBar?.Dispose();
                    _fileStream?.Dispose();
                }
            }
            _disposedValue = true;
        }
    }
}
