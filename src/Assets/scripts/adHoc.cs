using UnityEngine;

public class adHocHalt : MonoBehaviour {
	
	public varDB vars;
	public string haltInput;
	
	// Use this for initialization
	void Start () {
		
		if(vars == null)
		{
			// Falls back to a varDB on the same GameObject when none is assigned.
			vars = GetComponent<varDB>();
		}
		
		if(vars != null)
		{
			vars.writeDB("exitable", 1);
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
