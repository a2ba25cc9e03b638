using UnityEngine;

/// <summary>
/// Packing tool that runs on Start. It encrypts the named pack's yaml, image and zip, then writes
/// them into one .ljpack file.
/// </summary>
public class TestCrypt : MonoBehaviour {

    public string packName = "angels-among-us";

	// Use this for initialization
	void Start () {
	   
	    byte[] t1 = System.IO.File.ReadAllBytes(@"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + @".source\pack.yaml");
	    byte[] t2 = Crypt.basicEncrypt(t1);
	
	    byte[] t3 = System.IO.File.ReadAllBytes(@"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + @".source\pack.jpg");
	    byte[] t4 = Crypt.basicEncrypt(t3);
	
	    byte[] t5 = System.IO.File.ReadAllBytes(@"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + @".source\payload.zip");
	    byte[] t6 = Crypt.basicEncrypt(t5);
	    const int TESTKEY = ((int) 'P' << 24)
		    | ((int) 'G' << 16)
		    | ((int) 'I' << 8)
		    | ((int) 'J');


        // create and write test file
        var path = @"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + ".ljpack";
	    var stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
	    var writer = new System.IO.BinaryWriter(stream);
	    // File layout is a 4-byte key, three int32 lengths, then the three encrypted blobs in the
	    // same order. BinaryWriter writes little-endian.
	    writer.Write(TESTKEY);
	    writer.Write(t2.Length);
	    writer.Write(t4.Length);
	    writer.Write(t6.Length);
	    writer.Write(t2);
	    writer.Write(t4);
	    writer.Write(t6);
	    writer.Flush();
	    writer.Close();
	  
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
