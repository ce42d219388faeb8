using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.XPath;
using Ciphers;
using LanlaZa.Mobile.DataStructures.ThreeD;
using LanlaZa.Mobile.DcmHandler;
using LanlaZa.Mobile.DcmHandler.Encryption;

namespace LanlaZa.Mobile.DcmHandler
{
    /// <summary>
    /// TextureLoadingException.
    /// </summary>
    public class TextureLoadingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextureLoadingException"/> class.
        /// </summary>
        public TextureLoadingException() { }
    }

    /// <summary>
    /// DcmHandler Class - For handling of Hps and Dcm files.
    /// </summary>
    public class DcmHandler : IDcmHandler
    {
        private readonly DcmStreamCipher cipher = new DcmStreamCipher();

        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Loads the model from a stream.
        /// </summary>
        /// <param name="mdl">The MDL.</param>
        /// <param name="stream">The stream.</param>
        /// <returns>An async task.</returns>
        /// <exception cref="DcmEncryptionException">
        /// Exception is thrown for both encryption and decryption from provided stream in HPS/DCM.
        /// </exception>
        public async System.Threading.Tasks.Task LoadModelFromStream(IFacetModel mdl, Stream stream)
        {
            // Any load still running is cancelled first. Each call then gets a fresh token source.
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource = new CancellationTokenSource();
            // This load's own token: a later load replaces the field and cancels this one.
            var cancellationToken = this.cancellationTokenSource.Token;

            // The stream must be seekable. Setting Position on a non-seekable stream throws.
            stream.Position = 0;
            var document = HpsAndDcmDocument.FromStream(stream);

            // Decryption runs off the calling thread. The key comes from GetPassword.
            if (document.Encrypted)
            {
                // decrypting is slow.
                await System.Threading.Tasks.Task.Run(
                    () => { document.Decrypt(GetPassword); });
            }

            // Combined HPS and DCM Data.
            mdl.Clear();

            // The snapshot is taken after decryption, so the navigator sees plaintext.
            XPathDocument doc = document.XPathDocument;
            XPathNavigator nav = doc.CreateNavigator();

            // heavy task:
            await System.Threading.Tasks.Task.Run(
                    () =>
                    {
                        // Only the XPath snapshot is kept alive while the model loads.
                        document = null;
                        GC.Collect();
                        LoadModel(mdl, nav, cancellationToken);
                    });
        }

        /// <summary>
        /// Cancels the current loading of a model.
        /// </summary>
        public void Cancel()
        {
            this.cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Loads the model.
        /// </summary>
        /// <param name="mdl">The MDL.</param>
        /// <param name="nav">The nav.</param>
        /// <param name="token">The token.</param>
        /// <exception cref="TextureLoadingException">Unable to load texture.</exception>
        private static void LoadModel(IFacetModel mdl, XPathNavigator nav, CancellationToken token)
        {
            // Cancellation is checked only between the mesh, spline and texture stages. A stage
            // that has started runs to its end.
            token.ThrowIfCancellationRequested();

            new DcmModelHandler(nav).LoadDcmModel(mdl);

            token.ThrowIfCancellationRequested();

            SplineXmlImporter handler = new SplineXmlImporter(nav);

            handler.ReadSplines(mdl);

            token.ThrowIfCancellationRequested();

            TextureFacetReader textureReader = new TextureFacetReader(nav);
            // Any exception from the texture check is replaced by TextureLoadingException, and the
            // original exception is not kept.
            try 
            {
                textureReader.IsValid(mdl);
            }
            catch (Exception)
            {
                throw new TextureLoadingException();
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="keyVersion">The key version.</param>
        /// <returns>A string.</returns>
        private string GetPassword(IReadOnlyDictionary<string, string> properties, int keyVersion)
        {
            // Only key version 0 gets a key. Any other version gets null.
            if (keyVersion != 0)
                return null;

            return this.cipher.DefaultKey;
        }
    }
}
