namespace LanlaZa.Mobile.DcmHandler
{
    /// <summary>
    /// Messages and mesh XPaths for DcmModelHandler. The paths are this project's own layout: the
    /// original values are not in the source.
    /// </summary>
    internal static class Resources
    {
        internal const string MSG_INDATA_NULL = "The model document navigator is null.";
        internal const string MSG_ROOT_NAV_NULL = "The model document has no mesh root.";
        internal const string MSG_UNSUPPORTED_FORMAT = "The model document uses the old mesh layout, which is not supported.";
        internal const string MSG_UNKNOWN_FORMAT = "The model document's mesh layout is unknown.";

        internal const string XmlPath_MeshSceneRoot = "Scene";
        internal const string XmlPath_MeshSceneRoot_NestedModelScene = "ModelScene";
        internal const string XmlPath_MeshRoot = "Mesh";
        internal const string XmlPath_MeshLegacyRootRoot = "LegacyMesh";
        internal const string XmlPath_MeshOldRootRoot = "OldMesh";
        internal const string XmlPath_MeshDataBlob = "VertexData";
        internal const string XmlPath_MeshInfoBlob = "FacetInfo";
    }
}
