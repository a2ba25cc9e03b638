/*
 * At start, reads three source files of the named pack, passes each through Crypt.basicEncrypt,
 * and writes them after a header into a single .ljpack file.
 */
using UnityEngine;

public class TestCrypt : MonoBehaviour {

    public string packName = "angels-among-us";

	// Use this for initialization
	void Start () {
	   
	    byte[] yaml = System.IO.File.ReadAllBytes(@"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + @".source\pack.yaml");
	    byte[] encryptedYaml = Crypt.basicEncrypt(yaml);
	
	    byte[] image = System.IO.File.ReadAllBytes(@"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + @".source\pack.jpg");
	    byte[] encryptedImage = Crypt.basicEncrypt(image);
	
	    byte[] payload = System.IO.File.ReadAllBytes(@"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + @".source\payload.zip");
	    byte[] encryptedPayload = Crypt.basicEncrypt(payload);
	    // The header is this 32-bit constant, then the three result lengths as 32-bit integers.
	    // The raw bytes follow, unprefixed, in the same order (yaml, image, payload), so the
	    // lengths are what let a reader split them.
	    const int TESTKEY = ('P' << 24)
		    | ('G' << 16)
		    | ('I' << 8)
		    | ('J');


        // create and write test file
        var path = @"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\" + packName + ".ljpack";
	    var stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
	    var writer = new System.IO.BinaryWriter(stream);
	    writer.Write(TESTKEY);
	    writer.Write(encryptedYaml.Length);
	    writer.Write(encryptedImage.Length);
	    writer.Write(encryptedPayload.Length);
	    writer.Write(encryptedYaml);
	    writer.Write(encryptedImage);
	    writer.Write(encryptedPayload);
	    writer.Flush();
	    writer.Close();
	  
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
