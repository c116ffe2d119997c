/*
 * MonoBehaviour whose Start and Update bodies are both empty, so it adds no behaviour.
 */
using UnityEngine;

public class ResultFlash : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
	}
}
