/*
 * Static payload table; each new instance destroys the previous instance's GameObject.
 */
using UnityEngine;

public class PayloadManager : MonoBehaviour {
	public GameObject[] payloads;
	
	public static PayloadManager instance;
	private void Awake() {
		if (instance != null) {
			Destroy(instance.gameObject);
		}
		instance = this;
	}
	
	public GameObject GetPayload(int index) {
		return payloads[index];
	}
	
	public GameObject GetRandomPayload(ShopInfo shopInfo) {
		// The int upper bound of Random.Range is exclusive, so any payloadIndexes entry can be
		// chosen; it indexes this manager's payloads, not the shop's.
		return payloads[shopInfo.payloadIndexes[Random.Range(0, shopInfo.payloadIndexes.Length)]];
	}
}
