/*
 * Evaluates one C# expression typed into the input box when Enter is pressed, and shows the value
 * or the error text. RunScript wraps the expression in a generated class, compiles it in memory,
 * creates an instance and calls its Do method. setResult is the one place that updates the
 * display: it turns the background pink on failure and shows the first line of the message, with
 * the full text as a tooltip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MTail3.Commons;
using System.Threading;
using ICSharpCode.AvalonEdit;

namespace MTail3.Controls
{
    /// <summary>
    /// MLineCompilerBox.xaml の相互作用ロジック
    /// </summary>
    public partial class MLineCompilerBox : UserControl
    {
        /// <summary>
        /// 更新起動用タイマー
        /// </summary>
        private Timer runTimer = null;

        public MLineCompilerBox()
        {
            InitializeComponent();
        }
        private void input_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // エンターの場合のみ再計算
            if (e.Key == Key.Return)
            {
                // Marking Enter handled here stops it from being processed further by the input
                // box, so it runs the evaluation instead of entering the text.
                e.Handled = true;
                RunScript();
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// 式の計算を実行
        /// </summary>
        private void RunScript()
        {
            try
            {
                // 使用する外部アセンブリ情報
                var refAssemblies = new []{ 
                    "System.Core.dll", "Microsoft.CSharp.dll" 
                };

                // 名前空間
                var namespaces = new[]{ 
                    "System", "System.Collections.Generic", "System.Linq", "System.Text"
                };

                // 結果をクリア
                setResult(true, null);

                // 式が空の場合は計算しない
                if (string.IsNullOrEmpty(input.Text.Trim())) return;

                // コードの生成
                var code = string.Join("\n", namespaces.Select(ns => "using " + ns.Trim() + ";"));
                // The using lines are joined by "\n" with no trailing newline, so the class starts
                // on the same line as the last using, which is still valid C#.
                code += "public class MLineCompilerClass{";
                // The input becomes one parenthesised return expression. For "1+2" the method is
                // "public object Do(){ return (1+2); }" and Do returns a boxed 3.
                code += "public object Do(){ return (" + input.Text + "); }";
                code += "}";

                // コンパイルの開始
                var codeProvider = new Microsoft.CSharp.CSharpCodeProvider();
                var param = new System.CodeDom.Compiler.CompilerParameters();
                param.GenerateInMemory = true;
                param.ReferencedAssemblies.AddRange(refAssemblies);

                // まずはコンパイル
                var compileResult = codeProvider.CompileAssemblyFromSource(param, new[] { code });
                // On any compile error, each diagnostic is listed under a heading line. setResult
                // shows only the first line, so the result shows the heading and the tooltip
                // carries the details.
                if (compileResult.Errors.HasErrors)
                {
                    // 失敗
                    var sb = new StringBuilder();
                    sb.Append("スクリプトコンパイルエラー\n");
                    foreach (var err in compileResult.Errors) { sb.AppendLine(err.ToString()); }
                    setResult(false, sb.ToString());
                    return;
                }

                // インスタンスを生成して、実行する
                var assem = compileResult.CompiledAssembly;
                // The generated class has no namespace, so its plain name finds it in the compiled
                // assembly.
                var cls = assem.GetType("MLineCompilerClass");
                // Do is called through dynamic because the class's type is only known at run time.
                dynamic instance = Activator.CreateInstance(cls);
                object ret = instance.Do();
                // A null result formats as an empty string, so it looks the same as a blank
                // result.
                setResult(true, string.Format("{0}", ret));
            }
            catch (Exception e)
            {
                // Runtime failures, including exceptions thrown by the expression itself, are
                // shown with their stack trace and any inner exception's message and trace.
                var msg = e.Message + "\r\n" + e.StackTrace + (e.InnerException != null ? "--------\r\n" + e.InnerException.Message + "\r\n" + e.InnerException.StackTrace : string.Empty);
                setResult(false, msg);
            }
        }

        /// <summary>
        /// 計算結果を表示
        /// </summary>
        private void setResult(bool success, string msg)
        {
            // Null becomes empty so the split below always has a first element. For "a\r\nb" the
            // result shows "a" and the tooltip shows the whole text.
            if (msg == null) msg = string.Empty;
            if (success)
            {
                this.Background = Brushes.Transparent;
                error.ToolTip = msg;
                error.Visibility = Visibility.Collapsed;
                result.Text = msg.Split(new[] { '\r', '\n' }).First();
                result.ToolTip = msg;
            }
            else
            {
                this.Background = Brushes.LightPink;
                error.ToolTip = msg;
                error.Visibility = Visibility.Visible;
                result.Text = msg.Split(new[] { '\r', '\n' }).First();
                result.ToolTip = msg;
            }
        }
    }
}
