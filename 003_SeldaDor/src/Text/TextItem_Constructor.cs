/*
 * Creates a text item that holds its source and its input and compare filters, with the
 * compare-result cache starting as an empty weak reference.
 */
using System;

namespace SeldaDor.Text
{
	public partial class TextItem
	{
		public TextItem( TextSource source, InputFilter inputFilter, InputFilter compareFilter )
		{
			this.source = source ;
			this.inputFilter = inputFilter ;
			this.compareFilter = compareFilter ;
			this.compareFilterResult = new WeakReference( null ) ;
			//	Null: Ready keeps caretState as it is
			this.caretState_Original = CaretState.Null ;
		}
	}
}
