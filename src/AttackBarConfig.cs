using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// The attack bar: the marker's speed and the slots it runs over, each as long as its share of
/// the total length and worth its damage.
/// </summary>
public class AttackBarConfig {
	public class Slot {
		public float length;
		public int damage;
	}

	public float velocity;
	public List<Slot> slots = new List<Slot>();

	public AttackBarConfig() {
	}

	public AttackBarConfig(JSONObject json) {
		velocity = json.GetFloat("velocity");
		foreach (JSONValue slot in json.GetArray("slots")) {
			slots.Add(new Slot { length = slot.Obj.GetFloat("length"), damage = slot.Obj.GetInt("damage") });
		}
	}
}
