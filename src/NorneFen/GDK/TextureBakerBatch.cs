/*
 * Links a batch client and a TextureBaker and keeps a list of baker clients. Their selectionKey
 * values are offered as choices for selectedClient. TextureBakerClientAttribute points
 * KeySelectionAttribute at this class's GetClientList method, so the selectable keys come from
 * mBakerClients whenever that list is queried. The boolean fields carry editor-button attributes
 * naming the batch actions.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    public class TextureBakerBatch : MonoBehaviour
    {
        [ComponentSelector( typeof( ITextureBakerBatchClient ))]
        public MonoBehaviour          clientComponent;
        public TextureBaker           textureBaker;
        [TextureBakerClient]
        public string                 selectedClient;

        [EditorButton( "BakeBatch", true )]
        public bool                   bakeBatch;

        [EditorButton( "PrepareToBake", "", "", false, 0f, true, true )]
        public bool                   prepareToBake;

        [EditorButton( "BakeTexture", "", "", false, 0f, true, true )]
        public bool                   bakeTexture;

        [EditorButton( "MovePrev", "", "", false, 0f, true, true )]
        public bool                   movePrev;

        [EditorButton( "MoveNext", "", "", false, 0f, true, true )]
        public bool                   moveNext;
        
        [EditorButton( "ResetBake", "", "", false, 0f, true, true )]
        public bool                   resetBake;

        protected int                 mBakeCount;
        List< ITextureBakerClient >   mBakerClients;
        List< string >                mClientList = new List<string>();

        public ITextureBakerBatchClient client { get { return clientComponent as ITextureBakerBatchClient; } }

        /// <summary>
        /// Reuses one list instance, so a reference returned earlier is cleared and refilled on the
        /// next call. It is empty when mBakerClients is null, and null entries are skipped.
        /// </summary>
        public List< string > GetClientList()
        {
            mClientList.Clear();
            if( mBakerClients != null ) {
                for( int i = 0; i < mBakerClients.Count; i++ ) {
                    if( mBakerClients[i] != null ) mClientList.Add( mBakerClients[i].selectionKey );
                }
            }
            return mClientList;
        }
    }

    public class TextureBakerClientAttribute : KeySelectionAttribute
    {
        /// <summary>
        /// The method is referenced by its string name, so renaming GetClientList without updating
        /// this string breaks the link.
        /// </summary>
        public TextureBakerClientAttribute() : base( typeof( TextureBakerBatch ), "GetClientList", true, true ) {}
    }
}
