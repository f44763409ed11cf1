/*
 * Registers msgpack serializers for the peer-discovery types: the peer-type enum goes through the
 * enum writer, and PeerInfo goes out as a struct of its seven fields. Read must list the fields in
 * the same order as Write, so any field added to PeerInfo must go into both lists at the same
 * position.
 */
using almedor.wamp;
using almedor.serialization.msgpack;
using System.IO;

namespace almedor.serialization.msgpack
{


public class xmp_peer_type : ISerializer<xsm2.XsmPeerType> {
	public void Write(Stream dest, xsm2.XsmPeerType value){
		Registry.WriteEnum(dest, value);
	}

	public void Read(Stream src, ref xsm2.XsmPeerType value){
		Registry.ReadEnum(src, ref value);
	}

	public xsm2.XsmPeerType DefaultValue(){
		return xsm2.XsmPeerType.XSM_CLIENT;
	}
}


public class xmp_peer_info : ISerializer<xsm2.PeerInfo> {
	public void Write(Stream dest, xsm2.PeerInfo value){
		Registry.WriteStruct(dest, value.type, value.id, value.role, value.location, value.endpoint, value.physics_realm, value.LAN_mode);
	}

	public void Read(Stream src, ref xsm2.PeerInfo value){
		Registry.ReadStruct(src, ref value.type, ref value.id, ref value.role, ref value.location, ref value.endpoint, ref value.physics_realm, ref value.LAN_mode);
	}

	/// <summary>
	/// Read fills fields through ref, so it needs a non-null instance; this fresh object is what it
	/// starts from.
	/// </summary>
	public xsm2.PeerInfo DefaultValue(){
		return new xsm2.PeerInfo();
	}
}
};
