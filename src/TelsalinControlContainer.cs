/*
 * Hosts one control at the container's top-left corner and resizes it to the container's full
 * width and height on each Resize event.
 */
using System;
using System.Windows.Forms;

public class TelsalinControlContainer : ContainerControl {
    private Control Inner;

    private void resize_inner(object sender, EventArgs e) {
        Inner.Width = this.Width;
        Inner.Height = this.Height;
        GC.KeepAlive(this);
    }

    public TelsalinControlContainer(Control inner) {
        Inner = inner;
        this.Resize += new EventHandler(resize_inner);
        Inner.Left = 0;
        Inner.Top = 0;
        this.Controls.Add(inner);
        GC.KeepAlive(this);
    }
}
