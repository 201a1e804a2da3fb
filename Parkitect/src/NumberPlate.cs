/*
 * Shows a number on a row of digit meshes by shifting each digit's texture offset across a digit
 * atlas through one shared property block.
 */
using UnityEngine;

public class NumberPlate : MonoBehaviour
{
	private MeshRenderer[] digits;

	private MaterialPropertyBlock materialPropertyBlock;

	private int mainTexOffsetPropertyID;

	protected virtual void Awake()
	{
		materialPropertyBlock = new MaterialPropertyBlock();
		mainTexOffsetPropertyID = Shader.PropertyToID("_MainTex_ST");
		// The order of the child renderers sets the digit positions.
		digits = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in digits)
		{
			renderer.sortingOrder = -10;
		}
	}

	public void setNumber(int number)
	{
		int maxNumber = Mathf.RoundToInt(Mathf.Pow(10f, digits.Length)) - 1;
		number %= maxNumber;
		for (int i = 0; i < digits.Length - 1; i++)
		{
			int digit = number / Mathf.RoundToInt(Mathf.Pow(10f, i + 1));
			setDigit(i, digit);
		}
		setDigit(digits.Length - 1, number % 10);
	}

	private void setDigit(int index, int digit)
	{
		digits[index].GetPropertyBlock(materialPropertyBlock);
		// The atlas has three columns; digit 7 gives row 2 and column 1, so the offset is (1/3, 1
		// - 2/6).
		int row = digit / 3;
		int column = digit - row * 3;
		materialPropertyBlock.SetVector(mainTexOffsetPropertyID, new Vector4(1f, 1f, column / 3f, 1f - row / 6f));
		digits[index].SetPropertyBlock(materialPropertyBlock);
	}
}
