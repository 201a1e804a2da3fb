/*
 * Fills a box of sizeX by sizeZ with randomly chosen, sized and placed cloud prefabs in Start,
 * then offers two coroutines that move them aside for a reveal. Both coroutines give each cloud a
 * random delay of up to a quarter of the progress range. They advance progress by half the
 * unscaled frame time, so a cloud takes about two seconds and still moves when the time scale is
 * zero. Both rely on the clouds list that Start fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudLayer : MonoBehaviour {
	public GameObject[] cloudGOs;
	public int sizeX;
	public int sizeZ;

	private List<GameObject> clouds = new List<GameObject>();

	private void Start () {
		// Integer arithmetic runs left to right: sizeX 10 and sizeZ 5 give 50/2 = 25 clouds.
		int cloudCount = sizeX * sizeZ/2;
		for ( int i = 0; i < cloudCount; i++ ) {
			GameObject cloud = GameObject.Instantiate( cloudGOs[ UnityEngine.Random.Range(0, cloudGOs.Length) ], transform );
			cloud.transform.forward = -Vector3.right;
			cloud.transform.localScale = Vector3.one * UnityEngine.Random.Range( 1f, 1.5f );
			// x spans 0 to sizeX, and z is centred on the layer from -sizeZ/2 to sizeZ/2.
			cloud.transform.localPosition = new Vector3( UnityEngine.Random.Range(0f, sizeX), UnityEngine.Random.Range(0, 0.5f), UnityEngine.Random.Range( -sizeZ/2f, sizeZ/2f ) );

			clouds.Add(cloud);
		}
	}

	/// <summary>
	/// Slides every cloud along world x by moveDistance with Hermite easing. Clamp01 holds a cloud
	/// at its start while its offset is still negative.
	/// </summary>
	public IEnumerator animateReveal( float moveDistance ) {
		float[] cloudMoveTimeOffset = new float[ clouds.Count ];
		float[] cloudMoveStartPosition = new float[ clouds.Count ];

		for ( int i = 0; i < cloudMoveTimeOffset.Length; i++ ) {
			cloudMoveTimeOffset[i] = -UnityEngine.Random.Range( 0, 0.25f );
			cloudMoveStartPosition[i] = clouds[i].transform.position.x;
		}

		bool finished = false;
		while ( !finished ) {
			finished = true;

			for ( int i = 0; i < clouds.Count; i++ ) {
				cloudMoveTimeOffset[i] += Time.unscaledDeltaTime/2;

				Vector3 position = clouds[i].transform.position;
				position.x = Mathfx.Hermite( cloudMoveStartPosition[i], cloudMoveStartPosition[i] + moveDistance, Mathf.Clamp01( cloudMoveTimeOffset[i] ) );
				clouds[i].transform.position = position;

				// The loop ends only after every cloud's progress reaches 1.
				if ( cloudMoveTimeOffset[i] < 1 ) {
					finished = false;
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Works in local space. Only clouds whose starting local x is at most moveDistance move,
	/// sliding half that distance while shrinking to zero scale. The rest stay put and do not hold
	/// the loop open.
	/// </summary>
	public IEnumerator animateReveal2( float moveDistance ) {
		float[] cloudMoveTimeOffset = new float[ clouds.Count ];
		float[] cloudMoveStartPosition = new float[ clouds.Count ];
		Vector3[] cloudStartScale = new Vector3[ clouds.Count ];

		for ( int i = 0; i < cloudMoveTimeOffset.Length; i++ ) {
			cloudMoveTimeOffset[i] = -UnityEngine.Random.Range( 0, 0.25f );
			cloudMoveStartPosition[i] = clouds[i].transform.localPosition.x;
			cloudStartScale[i] = clouds[i].transform.localScale;
		}

		SoundAssetManager.Instance.campaignCloudMovement.play2D(-1);

		bool finished = false;
		bool movedAnyClouds = false;
		while ( !finished ) {
			finished = true;

			for ( int i = 0; i < clouds.Count; i++ ) {
				if ( cloudMoveStartPosition[i] > moveDistance ) {
					continue;
				}

				cloudMoveTimeOffset[i] = Mathf.Min( cloudMoveTimeOffset[i] + Time.unscaledDeltaTime / 2, 1 );

				// A negative offset is the start delay, and the cloud waits untouched.
				if ( cloudMoveTimeOffset[i] < 0 ) {
					finished = false;
				} else {
					clouds[i].transform.localScale = Vector3.Lerp( cloudStartScale[i], Vector3.zero, Mathfx.Hermite( 0, 1, cloudMoveTimeOffset[i] ) );

					Vector3 position = clouds[i].transform.localPosition;
					position.x = Mathfx.Hermite( cloudMoveStartPosition[i], cloudMoveStartPosition[i] + moveDistance/2, cloudMoveTimeOffset[i] );
					clouds[i].transform.localPosition = position;
					movedAnyClouds = true;

					if ( cloudMoveTimeOffset[i] < 1 ) {
						finished = false;
					}
				}
			}

			yield return null;
		}

		// When every cloud was skipped, the loop ends after one frame, so this pause keeps the
		// reveal lasting about a second.
		if ( !movedAnyClouds ) {
			yield return new WaitForSecondsRealtime( 1 );
		}
	}
}
