/*
 * Writes a file from base64 text that arrives one character at a time. Init converts the binary
 * size and block size into base64 character counts, truncates the target file and shows a download
 * progress form. ProcessChar fills a buffer up to one block; each full block is decoded and
 * appended to the file, and BlockFinished reports either ResponseOk for the next block or a final
 * status. EndTransmit closes the file, deletes it after a failure or cancel, closes the form and
 * re-enables main window events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evdenia.Properties;
using Evdenia.Utils;
using System.Windows.Forms;

namespace Evdenia.Communication.DataTransmit
{
    class FileDownloader : IDisposable
    {
        public delegate void BlockFinishedEventHandler(SequencesParser.ProcessStatus currentStatus);

        public event BlockFinishedEventHandler BlockFinished;

        /// <summary>
        /// Holds the base64 characters of the block being received; decoded and cleared once it
        /// reaches _bufferCapacity.
        /// </summary>
        private readonly List<char> _buffer = new List<char>();
        private int _blockSize;
        private int _bufferCapacity;
        /// <summary>
        /// Counted in base64 characters, not bytes, just like the progress total.
        /// </summary>
        private int _bytesLeft;
        private bool _disposedValue;
        /// <summary>
        /// When set, EndTransmit deletes the partly written file.
        /// </summary>
        private bool _fileDel;
        private string _fileName;
        private FileStream _fileStream;
        DataTransmitProgressBar _dataTransmitProgressBar;


        public void Dispose() => Dispose(true);

        // size ~ size in bytes
        public bool Init(string downloadFileName, int block, int size, out SequencesParser.ProcessStatus initialStatus)
        {
            // Every 3 binary bytes become 4 base64 characters, so a 3000-byte block is 4000
            // characters; a 1000-byte block gives 333 * 4 = 1332 characters.
            _blockSize = block / 3 * 4;  //converting block size from binary to base64
            _bytesLeft = size / 3 * 4;   //converting size from binary to base64
            // A partial group is padded to 4 characters: size 10 gives 12 + 4 = 16.
            if (size % 3 > 0)
                _bytesLeft += 4;
            _fileName = downloadFileName;
            _dataTransmitProgressBar = new DataTransmitProgressBar(Strings.Downloading___, false);
            _dataTransmitProgressBar.SetTotal(_bytesLeft);
            var parentForm = ((MainWindow)(WindowsFormsUtils.GetMainForm()));
            _dataTransmitProgressBar.StartProgress(parentForm);

            try
            {
                _fileStream = File.OpenWrite(_fileName);
                // Truncates an existing file, because OpenWrite does not.
                _fileStream.SetLength(0);
            }
            catch (Exception exc) when (exc is IOException || exc is ArgumentException || exc is UnauthorizedAccessException || exc is NotSupportedException)
            {
                _fileDel = true;
                _fileStream?.Close();
                _dataTransmitProgressBar?.Close();
                // The file could not be opened, so the form is closed and the caller gets
                // ResponseError with false.
                initialStatus = SequencesParser.ProcessStatus.ResponseError;
                return false;
            }

            initialStatus = SequencesParser.ProcessStatus.ResponseOk;

            // Main window events stay suppressed until EndTransmit re-enables them; an empty
            // download closes everything at once and returns false with ResponseOk.
            if (_bytesLeft > 0)
            {
                parentForm.SetSuppressEvents(true);
                ResetBuffer();
                return true;
            }
            else
            {
                _fileStream?.Close();
                _dataTransmitProgressBar?.Close();
                return false;
            }
        }

        public void ProcessChar(char ch)
        {
            _buffer.Add(ch);
            // Nothing is decoded until the buffer holds a whole block, or the smaller remainder
            // for the last block.
            if (_buffer.Count >= _bufferCapacity)
            {
                if (BufferToFile())
                {
                    _bytesLeft -= _bufferCapacity;
                    if (_bytesLeft == 0)
                    {
                        _dataTransmitProgressBar.SetStatus(Strings.Finished_);
                        _dataTransmitProgressBar.DoProgressStep(_bufferCapacity);
                        EndTransmit(SequencesParser.ProcessStatus.ResponseOkFinished);
                    }
                    else if (_dataTransmitProgressBar.CanceledByUser)
                    {
                        _dataTransmitProgressBar.SetStatus(Strings.Canceled_);
                        _fileDel = true;
                        EndTransmit(SequencesParser.ProcessStatus.ResponseStorno);
                    }
                    else
                    {
                        _dataTransmitProgressBar.DoProgressStep(_bufferCapacity);
                        ResetBuffer();
                        BlockFinished?.Invoke(SequencesParser.ProcessStatus.ResponseOk);
                    }
                }
                else
                {
                    _fileDel = true;
                    EndTransmit(SequencesParser.ProcessStatus.ResponseError);
                }
            }
        }

        private bool BufferToFile()
        {
            try
            {
                // Each block is a multiple of 4 characters except possibly the padded last one, so
                // every block decodes on its own.
                var byteArray = System.Convert.FromBase64String(new string(_buffer.ToArray()));
                _fileStream.Write(byteArray, 0, byteArray.Length);
                // Flush(true) pushes the written bytes through to disk before the next block is
                // requested.
                _fileStream.Flush(true);
                return true;
            }
            catch (Exception exc) when (exc is ArgumentException || exc is FormatException || exc is IOException || exc is ObjectDisposedException || exc is NotSupportedException)
            {
                return false;
            }

        }

        private void ResetBuffer()
        {
            _buffer.Clear();
            // Capacity is the smaller of the block size and what remains: 16 characters left with
            // 4000-character blocks gives 16.
            _bufferCapacity = _bytesLeft > _blockSize ? _blockSize : _bytesLeft;
        }

        /// <summary>
        /// Being async void, this returns to ProcessChar at the first await, so the final
        /// BlockFinished is raised about 700 ms later, after the form has closed.
        /// </summary>
        private async void EndTransmit(SequencesParser.ProcessStatus endWithStatus)
        {
            _fileStream?.Close();
            if (_fileDel)
            {
                try
                {
                    // Each failure to delete is reported in its own error box, and the flag then
                    // stays set.
                    File.Delete(_fileName);
                    _fileDel = false;
                }
                catch (IOException)
                {
                    WindowsFormsUtils.ShowErrorMessageBox(($"{Strings.CantDeleteOriginalFile} {Strings.IOError}"), $"{Strings.FinishTransportError}");
                }
                catch (ArgumentException)
                {
                    WindowsFormsUtils.ShowErrorMessageBox(($"{Strings.CantDeleteOriginalFile} {Strings.ArgumentError}"), $"{Strings.FinishTransportError}");
                }
                catch (UnauthorizedAccessException)
                {
                    WindowsFormsUtils.ShowErrorMessageBox(($"{Strings.CantDeleteOriginalFile} {Strings.UnauthorizedError}"), $"{Strings.FinishTransportError}");
                }
                catch (NotSupportedException)
                {
                    WindowsFormsUtils.ShowErrorMessageBox(($"{Strings.CantDeleteOriginalFile} {Strings.NotSupportedOperationError}"), $"{Strings.FinishTransportError}");
                }
            }
            if(_dataTransmitProgressBar is not null)
                await _dataTransmitProgressBar?.DelayedClose();
            BlockFinished?.Invoke(endWithStatus);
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
            // Set even when already disposed, so a second call does nothing.
            _disposedValue = true;
        }
    }
}
