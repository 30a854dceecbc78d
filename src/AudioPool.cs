/*
 * Holds one sound type's clips and plays them round-robin through matching sources, skipping any
 * call made within minInterval seconds of the last play.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioPool
{
	public string name;

	public AudioType type;

	[NonSerialized]
	public AudioSource[] sources;

	public AudioClip[] clips;

	[NonSerialized]
	public int index;

	[NonSerialized]
	public int length;

	public float minInterval;

	private float lastPlay;

	public void play()
	{
		if (Time.time - this.lastPlay > this.minInterval)
		{
			this.lastPlay = Time.time;
			this.sources[this.index].Play();
			// With three sources, index runs 0, 1, 2, 0.
			this.index = (this.index + 1) % this.length;
		}
	}

	public void setVolume(float newVolume)
	{
		for (int i = 0; i < this.length; i++)
		{
			this.sources[i].volume = newVolume;
		}
	}
}
