using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.XPath;
using Ciphers;
using LanlaZa.Mobile.DataStructures.ThreeD;

namespace LanlaZa.Mobile.DcmHandler
{
    /// <summary>
    /// The DcmModelHandler for handling the extraction of Dcm model data.
    /// </summary>
    public class DcmModelHandler : IDcmModelHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DcmModelHandler"/> class.
        /// </summary>
        public DcmModelHandler(XPathNavigator xmlNav)
        {
            // A null navigator is reported as a schema error.
            if (xmlNav == null)
                throw new XmlSchemaException(Resources.MSG_INDATA_NULL);

            // Go to dcm root node
            xmlNav.MoveToRoot();
            // This moves the caller's navigator itself, so its position changes.
            xmlNav.MoveToFirstChild();

            // Setup the model navigator

            XPathNavigator modelNav = this.GetSceneNav(xmlNav);

            // Base the remainding root info on scene settings
            rootNav = this.GetRootNavigator(modelNav);
        }

        /// <summary>
        /// Loads the DcmModel from (already) passed xml.
        /// </summary>
        public void LoadDcmModel(IFacetModel mdl)
        {
            if (this.rootNav == null)
                throw new Exception(Resources.MSG_ROOT_NAV_NULL);

            // The whole mesh blob is base64-decoded into memory before reading.
            using (MemoryStream memDataChunk = new MemoryStream(Convert.FromBase64String(this.rootNav.SelectSingleNode(Resources.XmlPath_MeshDataBlob).Value)))
            {
                LoadModelBase(mdl, this.rootNav.SelectSingleNode(Resources.XmlPath_MeshInfoBlob), memDataChunk);
            }
        }

        /// <summary>
        /// Uses the dcm content to fill a facet model.
        /// </summary>
        /// <param name="mdl">Model to be filled with dcm-data.</param>
        /// <param name="mobCompInfo">Node with the facet info.</param>
        /// <param name="memDataChunk">Datachunk containing facetdata.</param>
        private static void LoadModelBase(IFacetModel mdl, XPathNavigator mobCompInfo, MemoryStream memDataChunk)
        {
            using (var mobDataReader = new MemoryStream(Convert.FromBase64String(mobCompInfo.Value)))
            {
                FacetModelReader reader = new FacetModelReader();

                reader.ReadFacets(memDataChunk, mobDataReader, mdl);
            }
        }

        /// <summary>
        /// Checks for model Versions before making a DcmModelHandler object.
        /// </summary>
        private XPathNavigator GetRootNavigator(XPathNavigator nav)
        {

            // Lookup order: the current layout, then the legacy layout, which is accepted. The old
            // layout is rejected as unsupported, and anything else is reported as unknown.
            var dcmModelRoot = nav.SelectSingleNode(Resources.XmlPath_MeshRoot);
            if (dcmModelRoot != null)
                return dcmModelRoot;

            // automatically detect legacy root
            var dcmModelLegacyRoot = nav.SelectSingleNode(Resources.XmlPath_MeshLegacyRootRoot);
            if (dcmModelLegacyRoot != null)
                return dcmModelLegacyRoot;

            var dcmModelRootOld = nav.SelectSingleNode(Resources.XmlPath_MeshOldRootRoot);
            if (dcmModelRootOld != null)
                throw new Exception(Resources.MSG_UNSUPPORTED_FORMAT);

            throw new Exception(Resources.MSG_UNKNOWN_FORMAT);
        }

        private XPathNavigator GetSceneNav(XPathNavigator nav)
        {
            return nav.SelectSingleNode(Resources.XmlPath_MeshSceneRoot).SelectSingleNode(Resources.XmlPath_MeshSceneRoot_NestedModelScene);
        }

        /// <summary>
        /// The root navigator for used as searching base when reading dcm information.
        /// </summary>
        private readonly XPathNavigator rootNav;

        private readonly StreamChecksumVerifier checksumVerifier = new StreamChecksumVerifier();
    }
}
