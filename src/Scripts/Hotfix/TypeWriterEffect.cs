/*
 * Reveals a string in a FairyGUI text field step by step, with a randomized delay after each step.
 * A run of ASCII letters or underscores appears as one step and any other character appears alone,
 * so 'Hi 42' shows as 'Hi', ' ', '4', '2'. Progress lives in _fullText, _currentIndex and
 * _currentText. StartTyping resets these and AppendText extends them. A version counter lets a
 * newer loop supersede an older one that is still waiting on its delay.
 */
using System;
using System.Threading.Tasks;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class TypeWriterEffect
    {
        private GTextField _textField;
        private string _fullText;
        private string _currentText;
        private int _currentIndex;
        private float _typingSpeed;
        private float _speedVariation;
        private bool _isTyping;
        private bool _cancelRequested;
        /// <summary>
        /// This is bumped whenever a typing loop starts. A loop exits when its captured version no
        /// longer matches, and only the latest loop's finally block clears _isTyping.
        /// </summary>
        private int _typingVersion;
        private System.Random _random;
        
        public bool IsTyping => _isTyping;
        
        public TypeWriterEffect(GTextField textField, float typingSpeed = 0.18f, float speedVariation = 0.05f)
        {
            _textField = textField;
            _typingSpeed = typingSpeed;
            _speedVariation = speedVariation;
            _isTyping = false;
            _cancelRequested = false;
            _fullText = "";
            _currentText = "";
            _currentIndex = 0;
            _random = new System.Random();
        }
        
        /// <summary>
        /// 开始打字效果
        /// </summary>
        /// <param name="text">要显示的文本</param>
        public async void StartTyping(string text)
        {
            // 停止当前动画
            StopTyping();
            
            _fullText = text;
            _currentText = "";
            _currentIndex = 0;
            _textField.text = "";
            _isTyping = true;
            _cancelRequested = false;
            // StopTyping set the cancel flag, but the flag is cleared again above. So any older
            // loop is stopped by this version bump instead.
            int version = ++_typingVersion;
            
            try
            {
                await TypeTextAsync();
            }
            catch (OperationCanceledException)
            {
                // 动画被取消
            }
            finally
            {
                if (version == _typingVersion)
                    _isTyping = false;
            }
        }
        
        /// <summary>
        /// 追加文本到当前打字队列
        /// </summary>
        public void AppendText(string text)
        {
            _fullText += text;
            // Text appended while a loop runs is picked up by that loop's while condition. When
            // idle, non-empty text starts a new loop that resumes from _currentIndex instead of
            // starting over.
            if (!_isTyping && !string.IsNullOrEmpty(text))
            {
                _isTyping = true;
                _cancelRequested = false;
                AsyncTypeText();
            }
        }

        private async void AsyncTypeText()
        {
            int version = ++_typingVersion;
            try
            {
                await TypeTextAsync();
            }
            catch (OperationCanceledException)
            {
                // 动画被取消
            }
            finally
            {
                if (version == _typingVersion)
                    _isTyping = false;
            }
        }
        
        /// <summary>
        /// 停止当前打字动画
        /// </summary>
        public void StopTyping()
        {
            // The running loop only notices at its next check, after its current delay ends. Text
            // already shown stays on screen.
            _cancelRequested = true;
            _isTyping = false;
        }
        
        /// <summary>
        /// 跳过打字动画，直接显示全部文本
        /// </summary>
        public void SkipTyping()
        {
            StopTyping();
            // The shown text is replaced and _currentText and _currentIndex move to its end,
            // so a later AppendText continues from there.
            _textField.text = _fullText;
            _currentText = _fullText;
            _currentIndex = _fullText.Length;
        }
        
        /// <summary>
        /// 清空文本
        /// </summary>
        public void Clear()
        {
            // Unlike the other methods, this one tolerates a null text field.
            StopTyping();
            _fullText = "";
            _currentText = "";
            _currentIndex = 0;
            if (_textField != null)
            {
                _textField.text = "";
            }
        }

        private static bool IsEnglishWordChar(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
        }
        
        private async Task TypeTextAsync()
        {
            int version = _typingVersion;
            while (_currentIndex < _fullText.Length)
            {
                // Cancellation surfaces as an OperationCanceledException, which both async void
                // starters catch.
                if (_cancelRequested || version != _typingVersion)
                {
                    throw new OperationCanceledException();
                }
                
                char currentChar = _fullText[_currentIndex];
                bool isEnglishWordChar = IsEnglishWordChar(currentChar);
                
                if (isEnglishWordChar)
                {
                    int wordStart = _currentIndex;
                    int wordEnd = _currentIndex;
                    
                    // Digits are not word characters, so 'abc123' shows 'abc' in one step and then
                    // each digit alone.
                    while (wordEnd < _fullText.Length && IsEnglishWordChar(_fullText[wordEnd]))
                    {
                        wordEnd++;
                    }
                    
                    string word = _fullText.Substring(wordStart, wordEnd - wordStart);
                    _currentText += word;
                    _textField.text = _currentText;
                    _currentIndex = wordEnd;
                    
                    // NextDouble is in [0,1), so the delay is typingSpeed plus or minus
                    // speedVariation, floored at 10 ms. The defaults of 0.18 and 0.05 give 130 to
                    // 230 ms.
                    float variation = (float)(_random.NextDouble() * 2 - 1) * _speedVariation;
                    float actualDelay = Math.Max(0.01f, _typingSpeed + variation);
                    await FSTask.Delay((int)TimeSpan.FromSeconds(actualDelay).TotalMilliseconds);
                }
                else
                {
                    _currentText += currentChar;
                    _textField.text = _currentText;
                    _currentIndex++;
                    
                    float variation = (float)(_random.NextDouble() * 2 - 1) * _speedVariation;
                    float actualDelay = Math.Max(0.01f, _typingSpeed + variation);
                    await FSTask.Delay((int)TimeSpan.FromSeconds(actualDelay).TotalMilliseconds);
                }
            }
        }
        
        /// <summary>
        /// 设置打字速度
        /// </summary>
        public void SetTypingSpeed(float speed)
        {
            // There is no range check; zero or negative values fall to the 10 ms floor in
            // TypeTextAsync.
            _typingSpeed = speed;
        }
        
        /// <summary>
        /// 设置速度变化幅度
        /// </summary>
        public void SetSpeedVariation(float variation)
        {
            // The value is stored as an absolute value, so -0.1 and 0.1 give the same spread.
            _speedVariation = Math.Abs(variation);
        }
        
        public void Dispose()
        {
            // This only stops the animation; the text field and its text are left as they are.
            StopTyping();
        }
    }
}
