/*
 * Switches a camera into a stats view. enable and disable count nested requests, swap materials to
 * replacement shaders and back, and run coroutines that move tColor and tShockwave between 0 and 1
 * in unscaled time. OnRenderImage passes both values to the inherited material and draws two
 * full-screen passes over the depth buffer kept by SaveDepthImageEffect. When a disable animation
 * brings both values to 0, the component switches itself off, and OnDisable restores the shaders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class StatsViewImageEffect : ImageEffectBase
{
	[Serializable]
	public class ShaderReplacement
	{
		public Material material;

		public Shader replacementShader;

		private Shader replacedShader;

		public void apply()
		{
			// Only the first apply records the material's shader, so applying twice never saves
			// the replacement as the original.
			if (this.replacedShader == null)
			{
				this.replacedShader = this.material.shader;
			}
			this.material.shader = this.replacementShader;
		}

		public void revert()
		{
			this.material.shader = this.replacedShader;
		}
	}

	public StatsViewImageEffect.ShaderReplacement[] replacedShaders;

	public CaldavoEvent turnOnSound;

	public CaldavoEvent turnOffSound;

	private float tColor;

	private float tShockwave;

	/// <summary>
	/// Counts outstanding enable calls: two enables and one disable leave the effect on.
	/// </summary>
	private int enabledEffects;

	private Camera effectCamera;

	private SaveDepthImageEffect saveDepthImageEffect;

	private int progressColorPropertyID;

	private int progressShockwavePropertyID;

	private void Awake()
	{
		this.effectCamera = base.GetComponent<Camera>();
		this.saveDepthImageEffect = base.GetComponent<SaveDepthImageEffect>();
		this.progressColorPropertyID = Shader.PropertyToID("ProgressColor");
		this.progressShockwavePropertyID = Shader.PropertyToID("ProgressShockwave");
	}

	public void enable()
	{
		if (this.enabledEffects <= 0)
		{
			StatsViewImageEffect.ShaderReplacement[] shaderReplacements = this.replacedShaders;
			for (int i = 0; i < shaderReplacements.Length; i++)
			{
				StatsViewImageEffect.ShaderReplacement shaderReplacement = shaderReplacements[i];
				shaderReplacement.apply();
			}
			base.enabled = true;
			// Stopping running coroutines keeps a pending disable animation from calling
			// setDisabled after the effect is turned back on.
			base.StopAllCoroutines();
			base.CancelInvoke();
			base.StartCoroutine(this.animateEnableColor());
			base.StartCoroutine(this.animateEnableShockwave());
		}
		else
		{
			// When the effect is already on, a repeat request only replays the shockwave.
			base.StartCoroutine(this.animateEnableShockwave());
		}
		this.turnOnSound.play2D(-1f);
		this.enabledEffects++;
	}

	private IEnumerator<WaitForSeconds> animateEnableColor()
	{
		this.tColor = 0f;
		while (this.tColor < 1f)
		{
			// A rate of 1.2 per second brings the value from 0 to 1 in about 0.83 seconds.
			this.tColor = Mathf.Clamp01(this.tColor + Time.unscaledDeltaTime * 1.2f);
			yield return null;
		}
		yield break;
	}

	private IEnumerator<WaitForSeconds> animateEnableShockwave()
	{
		this.tShockwave = 0f;
		while (this.tShockwave < 1f)
		{
			this.tShockwave = Mathf.Clamp01(this.tShockwave + Time.unscaledDeltaTime * 1.2f);
			yield return null;
		}
		yield break;
	}

	public void disable()
	{
		this.enabledEffects--;
		if (this.enabledEffects <= 0)
		{
			StatsViewImageEffect.ShaderReplacement[] shaderReplacements = this.replacedShaders;
			for (int i = 0; i < shaderReplacements.Length; i++)
			{
				StatsViewImageEffect.ShaderReplacement shaderReplacement = shaderReplacements[i];
				shaderReplacement.revert();
			}
			// The enable animations are stopped so they cannot push the values back up while they
			// fade out.
			base.StopAllCoroutines();
			base.CancelInvoke();
			base.StartCoroutine(this.animateDisableColor());
			base.StartCoroutine(this.animateDisableShockwave());
			this.turnOffSound.play2D(-1f);
		}
	}

	private IEnumerator<WaitForSeconds> animateDisableColor()
	{
		this.tColor = 1f;
		while (this.tColor > 0f)
		{
			// A rate of 5 per second fades from 1 to 0 in 0.2 seconds.
			this.tColor = Mathf.Clamp01(this.tColor - Time.unscaledDeltaTime * 5f);
			yield return null;
		}
		// Both fade coroutines run this check, so the component turns off when both values have
		// reached 0, whichever finishes last.
		if (this.tColor <= 0f && this.tShockwave <= 0f)
		{
			this.setDisabled();
		}
		yield break;
	}

	private IEnumerator<WaitForSeconds> animateDisableShockwave()
	{
		this.tShockwave = 1f;
		while (this.tShockwave > 0f)
		{
			this.tShockwave = Mathf.Clamp01(this.tShockwave - Time.unscaledDeltaTime * 5f);
			yield return null;
		}
		if (this.tColor <= 0f && this.tShockwave <= 0f)
		{
			this.setDisabled();
		}
		yield break;
	}

	private void setDisabled()
	{
		base.enabled = false;
	}

	/// <summary>
	/// With no destination, which means drawing to the screen, a temporary texture shaped like the
	/// saved source is used. The depth buffer is bound alongside it, the passes are drawn into it,
	/// and it is blitted out and released.
	/// </summary>
	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		this.material.SetFloat(this.progressColorPropertyID, this.tColor);
		this.material.SetFloat(this.progressShockwavePropertyID, this.tShockwave);
		RenderTexture temporary = destination;
		if (destination == null)
		{
			temporary = RenderTexture.GetTemporary(this.saveDepthImageEffect.originalSource.width, this.saveDepthImageEffect.originalSource.height, 0, this.saveDepthImageEffect.originalSource.format, RenderTextureReadWrite.Default, this.saveDepthImageEffect.originalSource.antiAliasing);
		}
		Graphics.SetRenderTarget(temporary.colorBuffer, this.saveDepthImageEffect.originalSource.depthBuffer);
		this.material.mainTexture = source;
		this.blit(this.material, 0);
		this.blit(this.material, 1);
		if (destination == null)
		{
			Graphics.Blit(temporary, destination);
			RenderTexture.ReleaseTemporary(temporary);
		}
	}

	/// <summary>
	/// Draws one quad over the 0–1 orthographic viewport, with UVs matching its corners, so the
	/// chosen pass covers the whole render target.
	/// </summary>
	private void blit(Material material, int pass)
	{
		material.SetPass(pass);
		GL.PushMatrix();
		GL.LoadOrtho();
		GL.Begin(GL.QUADS);
		GL.TexCoord(new Vector3(0f, 0f, 0f));
		GL.Vertex3(0f, 0f, 0f);
		GL.TexCoord(new Vector3(1f, 0f, 0f));
		GL.Vertex3(1f, 0f, 0f);
		GL.TexCoord(new Vector3(1f, 1f, 0f));
		GL.Vertex3(1f, 1f, 0f);
		GL.TexCoord(new Vector3(0f, 1f, 0f));
		GL.Vertex3(0f, 1f, 0f);
		GL.End();
		GL.PopMatrix();
	}

	/// <summary>
	/// Shaders are restored on any disable, including one that bypasses disable().
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		StatsViewImageEffect.ShaderReplacement[] shaderReplacements = this.replacedShaders;
		for (int i = 0; i < shaderReplacements.Length; i++)
		{
			StatsViewImageEffect.ShaderReplacement shaderReplacement = shaderReplacements[i];
			shaderReplacement.revert();
		}
	}
}
