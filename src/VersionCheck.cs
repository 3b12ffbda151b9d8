/*
 * Sends the app version to the server's version endpoint and records whether the reply marks it
 * valid, opening the update dialog with the store link when it does not.
 */
using System;
using UnityEngine;

public class VersionCheck : MonoBehaviour
{
    private          bool       _checked;

    public void CheckVersion()
    {

        JSONObject bundle = new JSONObject( JSONObject.Type.OBJECT );
        bundle.AddField( "version", Application.version );

        JSONObject sendData = new JSONObject( JSONObject.Type.OBJECT );
        sendData.AddField( "bundle", bundle );

        NetworkRequestManager.Instance.LegacyRequest( "/version",
                NetworkRequestManager.ConvertJSONtoByteData( sendData ),
                NetworkRequestManager.GetWWWHeader( sendData ),
                OnVersionResponse 
            );
    }

    void OnVersionResponse( string response )
    {
        // The reply can arrive after this component is destroyed; Unity's null comparison catches
        // that and drops it.
        if ( this == null )
            return;

        JSONObject json = new JSONObject( response );
        // A reply without a valid field counts as invalid and opens the dialog.
        bool valid = json.GetBool( "valid", false );
        string required = json.GetString( "required", string.Empty );
        string store = json.GetString( "storeUrl", string.Empty );

        //if we got a response with invalid client version, show the update dialog
        if ( !valid )
        {
            GUIManager.ShowUpdateDialog( store );
        }

        // Stays false until a valid reply arrives, so IsVersionChecked is also false while the
        // request is pending.
        _checked = valid;
    }

    public bool IsVersionChecked()
    {
        return _checked;
    }
}
