namespace SeldaDor
{
	/// <summary>
	/// NoParamMethod(引数なしメソッド)
	/// </summary>
	public delegate void NoParamMethod();
}
