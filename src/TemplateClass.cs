using UnityEngine;


/// <summary>
/// Naming example only; its methods do nothing.
/// </summary>
public class TemplateClass : MonoBehaviour
{
	float myMember1; //camel casing with leading minus
	public float myMember2; //camel casing without leading minus

	float myPropMember;

	public float MyProperty1 { get; set; }
	public float MyProperty2 {
		get {
			return myPropMember;
		}
		set {
			myPropMember = value;
		}
	}

	void DoSomething()
	{
		for (int i = 0; i < 10; i++)
		{
			//doing something
		}
	}

	void Start()
	{
		
	}

	void Update()
	{

	}
}
