using SensorsAnalytics;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the analytics event names and integer result codes used across the app, plus two static
/// helpers. PushResult reports a task outcome, and StartTimer/StopTimer measure elapsed time
/// between named points. The string constants are what the analytics backend receives, so renaming
/// a member is safe but changing a string value splits its data from what was recorded earlier.
/// Some member names do not match their values, for example learning_class_audio_play sends
/// "learning_class_audio_click", so look up the value, not the name.
/// </summary>
public class SensorsEventHelper
{
    #region 基础事件名称
    /// <summary>
    /// IDE场景-常规=>C++代码运行
    /// 事件参数：
    /// context_runCodeType  运行类型（run：双击运行； exam：对话运行； test：0-0运行）
    /// context_recordResult 运行结果（error：运行报错。空：无报错）
    /// context_errorCode    报错信息主要分为：解析报错，类型报错，其他报错
    /// </summary>
    public const string coding_morton_cpp_state = "coding_morton_cpp_state";

    /// <summary>
    /// IDE场景-编译C++代码运行
    /// 事件参数：
    /// context_runCodeType  运行类型（run：双击运行； exam：对话运行； test：0-0运行）
    /// context_recordResult 运行结果（error：运行报错。空：无报错）
    /// context_errorCode    报错信息主要分为：解析报错，类型报错，其他报错
    /// </summary>
    public const string learning_class_cpp_runCode = "learning_class_cpp_runCode";

    /// <summary>
    /// 所有IDE场景-上下关|舞台 图标点击数据上报（点击切换按钮时触发）
    /// 事件参数 
    /// context_curStage 图标目标位置（up或down）
    /// 
    /// 此处需要新增保存学员是否打开过舞台，作为判断[舞台] [代码] 状态的依据，这对算符点击弹题方法有影响
    /// </summary>
    public const string learning_class_stageSwitch = "learning_class_stageSwitch";

    /// <summary>
    /// 所有IDE场景-快捷输入小键盘出现
    /// 事件参数：
    /// 1. keyboard_version  // 面板版本（black:黑色，blue:蓝色，gray:灰色）
    /// 2. keyboard_direction // 快捷键方向（初始为正向）
    /// 新增：判断是否是蓝牙小键盘出发的，A/B状态
    /// 
    /// C++黑色：双击数字
    /// Python蓝色：标点符号/增加背景视图/削弱固顶底部的加粗线条
    /// Scratch灰色:小键盘点击坐标不一致
    /// 固顶：差异：符号/方向角/无粘性
    /// </summary>
    public const string learning_class_quickinput_show = "learning_class_quickinput_show";

    /// <summary>
    /// 所有IDE场景-快捷输入代码键盘滑动切换
    /// 事件参数：
    /// 1. keyboard_version // 面板版本
    /// 2. switch_direction // 切换方向下
    /// </summary>
    public const string learning_class_quickinput_codeclick = "learning_class_quickinput_codeclick";

    /// <summary>
    /// 所有IDE场景-快捷输入键盘按钮点击事件
    /// 事件参数：
    /// 1.keyboard_button   // 键盘按钮名称 
    /// 2.keyboard_version  // 面板版本
    /// 3.keyboard_pattern  //代码模式（input:代码符号有值，special:代码符号特殊值，code：代码模式）
    /// 4. context_first_digit 第一位数字
    /// 
    /// 新增，函数按钮使用 special 模式

    /// 固顶：上角标（input）/下角标（code）/三角按钮（special）/两边的三角（scroll）/超长数字区平台黑色空白区/switch_direction 切换方向
    /// 浮空：两类（字母和符号）
    /// </summary>
    public const string learning_class_quickinput_click = "learning_class_quickinput_click";

    /// <summary>
    /// 所有IDE场景-开启快捷键盘锁定功能
    /// </summary>
    public const string learning_class_keyboard_lock = "learning_class_keyboard_lock";

    /// <summary>
    /// C++-开启/关闭快捷键盘锁定
    /// 事件参数
    /// switch_state 开关状态
    /// </summary>
    public const string learning_class_keyboard_switching_lock = "learning_class_keyboard_switching_lock";

    /// <summary>
    /// 所有IDE场景-快捷键盘背书数据化埋点（bug步骤需求设计说明第59步笔记：不应有任何参数）（用户触发 C++ 快捷键盘展示提示条 的次数）
    /// </summary>
    public const string learning_class_keyboardtip_show = "learning_class_keyboardtip_show";

    /// <summary>
    /// 所有IDE场景-出现蓝牙小键盘样式数据化埋点（bug步骤需求设计说明第60步笔记：不应有任何参数）
    /// </summary>
    public const string learning_class_bluetoothswitch_show = "learning_class_bluetoothswitch_show";

    /// <summary>
    /// 所有IDE场景-快捷输入符号键盘展示
    /// 事件参数：
    /// 1. keyboard_version 面板版本（blue:蓝色、black:黑色，gray:灰色）
    /// </summary>
    public const string learning_ide_quickinput_button_show = "learning_ide_quickinput_button_show";

    /// <summary>
    /// 快捷输入键盘展示
    /// </summary>
    public const string learning_ide_quickinput_keyboard_show = "learning_ide_quickinput_keyboard_show";

    /// <summary>
    /// C++-输入源码
    /// </summary>
    public const string learning_ide_quickinput_input = "learning_ide_quickinput_input";

    /// <summary>
    /// IDE场景-图片查看
    /// 事件参数：
    /// button      查看操作 (放大，缩小)
    /// file_task   图片所属任务
    /// </summary>
    public const string learning_class_picture_click = "learning_class_picture_click";

    /// <summary>
    /// IDE场景-音频播放
    /// 事件参数：
    /// button      播放操作 (开始，停止)
    /// file_task   音频所属任务
    /// </summary>
    public const string learning_class_audio_play = "learning_class_audio_click";

    /// <summary>
    /// IDE场景-视频播放
    /// 事件参数：
    /// button      播放操作 (开始，停止，最大化，最小化)
    /// file_task   视频所属任务
    /// </summary>
    public const string learning_class_video_play = "learning_class_video_click";

    /// <summary>
    /// C++-蓝牙小键盘点击事件
    /// </summary>
    public const string learning_class_bluetoothkeyboard_click = "learning_class_bluetoothkeyboard_click";

    /// <summary>
    /// C++-蓝牙小键盘重新出现
    /// </summary>
    public const string learning_class_bluetoothkeyboard_reappear = "learning_class_bluetoothkeyboard_reappear";

    /// <summary>
    /// C++-舞台弹窗按钮展示数据化埋点
    /// </summary>
    public const string learning_class_stage_window_show = "learning_class_stage_window_show";

    /// <summary>
    /// C++-舞台弹窗关闭数据化埋点
    /// </summary>
    public const string learning_class_stage_window_close = "learning_class_stage_window_close";

    /// <summary>
    /// 舞台键盘展示
    /// </summary>
    public const string learning_class_stage_keyboard_show = "learning_class_stage_keyboard_show";

    /// <summary>
    /// IDE场景-示例数点击
    /// 事件参数：
    /// type       点击类型（begin:默认代码 / stdin：选择输入 /last：上一步代码 / stdout：标准代码）
    /// </summary>
    public const string learning_class_sampleinput_click = "learning_class_sampleinput_click";

    /// <summary>
    /// IDE场景-C++场景-复位按钮点击
    /// </summary>
    public const string Learning_class_cpp_reset_click = "learning_class_cpp_reset_click";

    /// <summary>
    /// IDE场景-C++场景-字体设置按钮点击
    /// </summary>
    public const string Learning_class_cpp_fontsize_click = "learning_class_cpp_fontsize_click";

    /// <summary>
    /// IDE场景-C++场景-卡对话状态下点击[舞台]按钮
    /// </summary>
    public const string Learning_class_cpp_stagestate_click = "learning_class_cpp_stagestate_click";

    /// <summary>
    /// IDE场景-C++场景-卡对话状态下点击[控制台]按钮
    /// </summary>
    public const string Learning_class_cpp_console_click = "learning_class_cpp_console_click";

    /// <summary>
    /// C++-OJ提交
    /// </summary>
    public const string Learning_class_cpp_ojsubmit = "learning_class_cpp_ojsubmit";

    /// <summary>
    /// C++-再试一次
    /// </summary>
    public const string Learning_class_cpp_tryagain = "learning_class_cpp_tryagain";

    /// <summary>
    /// C++-进入下一题
    /// </summary>
    public const string Learning_class_cpp_go_next = "learning_class_cpp_gonext";

    /// <summary>
    /// C++-添加自己的用例
    /// </summary>
    public const string Learning_class_cpp_ojaddcase = "learning_class_cpp_ojaddcase";

    /// <summary>
    /// C++-拷贝模式按钮出现
    /// </summary>
    public const string Learning_class_cpp_copymode_show = "learning_class_cpp_copymode_show";

    /// <summary>
    /// C++-拷贝模式按钮点击
    /// </summary>
    public const string Learning_class_cpp_copymode_click = "learning_class_cpp_copymode_click";

    /// <summary>
    /// C++-拷贝模式关闭按钮点击
    /// </summary>
    public const string Learning_class_cpp_copymode_close = "learning_class_cpp_copymode_close";

    /// <summary>
    /// C++-提交按钮点击
    /// </summary>
    public const string learning_class_cpp_submitclick = "learning_class_cpp_submitclick";

    /// <summary>
    /// C++-提交按钮显示
    /// </summary>
    public const string learning_class_cpp_submitshow = "learning_class_cpp_submitshow";

    /// <summary>
    /// IDE场景-运行代码提示展示
    /// </summary>
    public const string Coding_morton_runCodeTip_show = "coding_morton_runCodeTip_show";

    /// <summary>
    /// 启动应用
    /// </summary>
    public const string u3d_app_start_up = "u3d_app_start_up";

    /// <summary>
    /// 第一次启动应用
    /// </summary>
    public const string u3d_app_first_start_up = "u3d_app_first_start_up";

    /// <summary>
    /// 应用启动情况
    /// </summary>
    public const string u3d_app_start_up_result = "u3d_app_start_up_result";

    /// <summary>
    /// 应用启动情况(包括下载流程)
    /// </summary>
    public const string u3d_app_start_up_result_with_updating = "u3d_app_start_up_result_with_updating";

    /// <summary>
    /// 系统状态 => 是否可以联网
    /// </summary>
    public const string coding_equipment_available_status = "coding_equipment_available_status";

    /// <summary>
    /// 进入登录界面
    /// </summary>
    public const string u3d_login_page_show = "u3d_login_page_show";

    /// <summary>
    /// 点击登录按钮
    /// </summary>
    public const string u3d_login_button_click = "u3d_login_button_click";

    /// <summary>
    /// 登录成功
    /// </summary>
    public const string u3d_login_success = "u3d_login_success";

    /// <summary>
    /// 展示首页界面
    /// </summary>
    public const string u3d_homePage_show = "u3d_homePage_show";

    /// <summary>
    /// 点击年级或算法按钮
    /// </summary>
    public const string u3d_homePage_major_click = "u3d_homePage_major_click";

    /// <summary>
    /// 点击个人中心
    /// </summary>
    public const string u3d_homePage_userCenter_click = "u3d_homePage_userCenter_click";

    /// <summary>
    /// 点击设置按钮
    /// </summary>
    public const string u3d_settings_click = "u3d_settings_click";

    /// <summary>
    /// 展示选择年级界面
    /// </summary>
    public const string u3d_major_show = "u3d_major_show";

    /// <summary>
    /// 点击单元
    /// </summary>
    public const string u3d_major_unit_click = "u3d_major_unit_click";

    /// <summary>
    /// 点击选择年级按钮
    /// </summary>
    public const string u3d_major_selectBox_click = "u3d_major_selectBox_click";

    /// <summary>
    /// 课件下载完成
    /// </summary>
    public const string u3d_class_download_result = "u3d_class_download_result";

    /// <summary>
    /// 敲击合法的键盘按键
    /// </summary>
    public const string u3d_tech_key_enter = "u3d_tech_key_enter";

    /// <summary>
    /// 键盘按键发生错误
    /// </summary>
    public const string u3d_tech_key_error = "u3d_tech_key_error";

    /// <summary>
    /// 视频播放完毕
    /// </summary>
    public const string u3d_tech_key_leave = "u3d_tech_key_leave";

    /// <summary>
    /// 开始播放视频
    /// </summary>
    public const string u3d_video_start = "u3d_video_start";

    /// <summary>
    /// 视频缓冲
    /// </summary>
    public const string u3d_video_buffer = "u3d_video_buffer";

    /// <summary>
    /// 未知异常
    /// </summary>
    public const string u3d_tech_common_error = "u3d_tech_common_error";

    /// <summary>
    /// mortonalgo/oldapi/ossprivate/uploadCompleted
    /// </summary>
    public const string u3d_file_upload_result = "u3d_file_upload_result";

    /// <summary>
    /// 素养估值课件提交按钮点击
    /// </summary>
    public const string u3d_class_homework_submit_click = "u3d_class_homework_submit_click";

    /// <summary>
    /// 素养估值课件提交结果
    /// </summary>
    public const string u3d_class_homework_submit_success = "u3d_class_homework_submit_success";

    /// <summary>
    /// 监控开启
    /// </summary>
    public const string app_learning_performance_analysis = "app_learning_performance_analysis";

    /// <summary>
    /// 监控开启内存版
    /// </summary>
    public const string app_learning_performance_analysis_mem = "app_learning_performance_analysis_mem";

    /// <summary>
    /// Event name for web/JS errors reported through the Unity side. It carries no documented
    /// parameters.
    /// </summary>
    public const string u3d_js_web_error = "u3d_js_web_error";

    /// <summary>
    /// 网络请求
    /// </summary>
    public const string app_net_info = "app_net_info";

    /// <summary>
    /// 设备信息
    /// </summary>
    public const string u3d_device_report = "u3d_device_report";

    /// <summary>
    /// 前后台切换
    /// </summary>
    public const string u3d_app_foreground_change = "u3d_app_foreground_change";

    /// <summary>
    /// IDE 课程加载时间
    /// </summary>
    public const string u3d_ide_load_success_time = "u3d_ide_load_success_time";

    /// <summary>
    /// 角色付费弹窗展示时埋点（页面展示 / 单元展示）
    /// </summary>
    public const string paidcharacter_tab_show = "paidcharacter_tab_show";

    /// <summary>
    /// 角色付费弹窗点击任意角色埋点（页面点击 / 单元点击）
    /// </summary>
    public const string paidcharacter_tab_click = "paidcharacter_tab_click";

    /// <summary>
    /// 角色付费支付点击埋点（页面支付 / 单元支付）
    /// </summary>
    public const string paidcharacter_pay_click = "paidcharacter_pay_click";

    /// <summary>
    /// 角色付费确认点击埋点（页面确认 / 单元确认）
    /// </summary>
    public const string paidcharacter_comfirm_click = "paidcharacter_comfirm_click";

    /// <summary>
    /// 登录页面 - 本地存储标志判断“是否已勾选用户隐私协议及服务条款”为“否”时弹出提示弹窗展示情况（UI图页面弹窗，点击页面任意位置关闭弹窗）
    /// </summary>
    public const string u3d_login_unselectedClause_popup_show = "u3d_login_unselectedClause_popup_show";

    /// <summary>
    /// 登录页面 - 本地存储标志判断“是否已勾选用户隐私协议及服务条款”为“否”时弹出提示弹窗点击情况（UI图页面弹窗，点击页面任意位置关闭弹窗）
    /// </summary>
    public const string u3d_login_unselectedClause_popup_click = "u3d_login_unselectedClause_popup_click";
    #endregion

    #region 语音助手事件
    /// <summary>
    /// 语音助手点击事件
    /// </summary>
    public const string coding_morton_scratch_voice_assistant_click = "coding_morton_scratch_voice_assistant_click";
    /// <summary>
    /// 语音助手播放成功事件
    /// </summary>
    public const string coding_morton_scratch_voice_play_success = "coding_morton_scratch_voice_play_success";
    #endregion

    #region 摩顿天课战术部门策略触发埋点
    /// <summary>
    /// 摩顿天课 => 课件端密集埋点触发变化
    /// 事件动态参数：
    /// params:{
    ///     strategy_event:{     //触发键
    ///          strategy_info:{    // condition when event->info
    ///               STRATEGY_TYPE:INT  //触发状态(0：未start，1：触发start，-1： 触发关闭stop)
    ///          }
    ///      }
    /// }
    /// </summary>
    public const string coding_strategy_condition_triggered = "coding_strategy_condition_triggered";
    #endregion
    #region 状态事件
    /// <summary>
    /// State events for the code keyboard: mode switching, clicks, raw key-downs and Bluetooth
    /// keyboard connection. These names have no parameter contract written down here.
    /// </summary>
    public const string learning_class_keyboard_switching = "learning_class_keyboard_switching";
    /// <summary>
    /// Keyboard click as a state event. It is separate from learning_class_quickinput_click, which
    /// covers the quick-input panel buttons.
    /// </summary>
    public const string learning_class_keyboard_click = "learning_class_keyboard_click";
    /// <summary>
    /// Raw key-down on the code keyboard. The "KeyDown" casing is part of the sent value, so keep
    /// it exactly as written.
    /// </summary>
    public const string learning_class_keyboard_KeyDown = "learning_class_keyboard_KeyDown";
    /// <summary>
    /// Fired when a Bluetooth keyboard connects. Pair it with
    /// learning_class_bluetoothkeyboard_click and learning_class_bluetoothkeyboard_reappear when
    /// reading keyboard sessions.
    /// </summary>
    public const string learning_class_bluetoothkeyboard_connect = "learning_class_bluetoothkeyboard_connect";

    /// <summary>
    /// IDE场景-空格输入
    /// 事件参数：
    /// keyboard_act    输入动作
    /// source          发起方（input：代码框、stdin：控制台输入框）
    /// </summary>
    public const string learing_class_console_input = "learing_class_console_input";
    /// <summary>
    /// 事件参数:
    /// console_input_prompt  体验点前置空格输入弹窗
    /// </summary>
    public const string learing_class_console_inputTips_show = "learing_class_console_inputTips_show";
    /// <summary>
    /// 事件参数:
    /// console_input_prompt  体验点前置空格输入弹窗
    /// </summary>
    public const string learing_class_console_inputTips_disappear = "learing_class_console_inputTips_disappear";
    /// <summary>
    /// IDE场景-空格输入计数
    /// </summary>
    public const string learning_class_IDEblanks_input = "learning_class_IDEblanks_input";

    /// <summary>
    /// IDE => 跳过率
    /// 参数：
    /// keyboard_skip_rate  点击次数
    /// </summary>
    public const string u3d_track_ide_skip = "u3d_track_ide_skip";

    /// <summary>
    /// IDE => 跳过分母
    /// </summary>
    public const string coding_ide_skip_denom = "coding_ide_skip_denom";

    /// <summary>
    /// IDE => 键打精灵(首页展示)
    /// 参数:
    /// typing_game_home_page_version  体验点前置空格输入弹窗
    /// </summary>
    public const string typingELF_homepage_show = "typingELF_homepage_show";
    /// <summary>
    /// IDE => 键打精灵(首页点击)
    /// 参数:
    /// typing_game_home_page_click  体验点前置空格输入弹窗
    /// </summary>
    public const string typingELF_homepage_click = "typingELF_homepage_click";
    /// <summary>
    /// WEB => 推荐App弹框(展示点击事件)
    /// </summary>
    public const string coding_app_replaceAppGuide_show = "coding_app_replaceAppGuide_show";
    /// <summary>
    /// WEB => 推荐App弹框点击事件
    /// </summary>
    public const string coding_app_replaceAppGuide_click = "coding_app_replaceAppGuide_click";

    /// <summary>
    /// 摩顿天课 => 节点-挑战目标弹窗出现
    /// </summary>
    public const string coding_morton_challengeGoal_pop_show = "coding_morton_challengeGoal_pop_show";

    /// <summary>
    /// 摩顿天课 => 节点-挑战目标响应展示
    /// </summary>
    public const string coding_morton_challengeGoal_item_show = "coding_morton_challengeGoal_item_show";

    /// <summary>
    /// 摩顿天课 => 节点-无弹窗入口，课件播放按钮点击
    /// </summary>
    public const string s3_stage_play_click = "s3_stage_play_click";

    /// <summary>
    /// 摩顿天课 => 节点-挑战目标条目被点击（标题，内容点击）
    /// </summary>
    public const string coding_morton_challengeGoal_item_click = "coding_morton_challengeGoal_item_click";

    /// <summary>
    /// 摩顿天课 => 视频-进度条拖动行为
    /// </summary>
    public const string coding_morton_video_progress_drag = "coding_morton_video_progress_drag";

    /// <summary>
    /// 摩顿天课 => 视频-进度条快进超过指定阙值提示"您还没有看懂"
    /// </summary>
    public const string coding_morton_video_progress_fastforward_ban = "coding_morton_video_progress_fastforward_ban";

    /// <summary>
    /// 摩顿天课 => 视频-加速按钮点击-变速按钮点击
    /// </summary>
    public const string coding_morton_video_speed_button_click = "coding_morton_video_speed_button_click";

    /// <summary>
    /// 摩顿天课 => 视频-加速按钮被选择-变速选中
    /// </summary>
    public const string coding_morton_video_speed_select = "coding_morton_video_speed_select";

    /// <summary>
    /// 摩顿天课 => IDE-点击运行按钮运行“错误-学习列表-上传”
    /// </summary>
    public const string coding_morton_s3_stage_errListUpload = "coding_morton_s3_stage_errListUpload";

    /// <summary>
    /// 摩顿天课 => IDE-点击运行按钮运行“图片-提交-上传”
    /// </summary>
    public const string coding_morton_s3_snapshot_submit = "coding_morton_s3_snapshot_submit";

    /// <summary>
    /// 首页-跳出应用，访问值此专字页面
    /// </summary>
    public const string coding_homepage_typing_click = "coding_homepage_typing_click";

    /// <summary>
    /// 系统状态 => 设备信息
    /// </summary>
    public const string coding_equipment_information = "coding_equipment_information";

    /// <summary>
    /// schema => JSBridge 耗时
    /// </summary>
    public const string app_functionSchemaTime = "app_functionSchemaTime";

    /// <summary>
    /// 计算打点数据开始点
    /// </summary>
    public const string Challengetime = "Challengetime";

    /// <summary>
    /// 登录 => 结果(非业务码，HTTP状态；离线登录情况，标注“offine”)
    /// </summary>
    public const string coding_app_login_result = "coding_app_login_result";

    /// <summary>
    /// 课程中心-单元：进入用户点击单元的时间
    /// </summary>
    public const string coding_morton_unit_enter = "coding_morton_unit_enter";

    /// <summary>
    /// 课程中心-单元：进入用户点击单元的时间，离开点击返回首页的时间
    /// </summary>
    public const string coding_morton_unit_leave = "coding_morton_unit_leave";

    /// <summary>
    /// 课程中心-小节：进入用户点击小节的时间
    /// </summary>
    public const string coding_morton_chapter_enter = "coding_morton_chapter_enter";

    /// <summary>
    /// 课程中心-小节：进入用户点击小节的时间，离开点击返回首页的时间
    /// </summary>
    public const string coding_morton_chapter_leave = "coding_morton_chapter_leave";

    /// <summary>
    /// 课程中心-节点内子活动：进入用户点击节点内子活动的时间
    /// </summary>
    public const string coding_morton_node_enter = "coding_morton_node_enter";

    /// <summary>
    /// 课程中心-节点内子活动：进入用户点击节点内子活动的时间，离开点击返回的时间
    /// </summary>
    public const string coding_morton_node_leave = "coding_morton_node_leave";

    /// <summary>
    /// 课程中心-课程目录按钮：课程目录按钮被点击
    /// </summary>
    public const string learning_class_nodeList_click = "learning_class_nodeList_click";

    /// <summary>
    /// 课程中心-课程目录按钮：课程目录列表项被点击
    /// </summary>
    public const string learning_class_Node_click = "learning_class_Node_click";

    /// <summary>
    /// 课程中心-课程目录按钮：课程目录按钮显示
    /// </summary>
    public const string learning_class_nodeList_show = "learning_class_nodeList_show";

    /// <summary>
    /// 课件端 => 课程弹窗行为(点击正文行为)
    /// </summary>
    public const string learning_class_videoNode_click = "learning_class_videoNode_click";

    /// <summary>
    /// 课程保护眼睛功能-visibility=true后调用
    /// </summary>
    public const string learning_protectEyes_start = "learning_protectEyes_start";

    /// <summary>
    /// 课程保护眼睛功能-visibility=false后调用
    /// </summary>
    public const string learning_protectEyes_end = "learning_protectEyes_end";

    /// <summary>
    /// 课件端 => 课程视频节点展示
    /// </summary>
    public const string learning_class_videoNode_show = "learning_class_videoNode_show";

    /// <summary>
    /// 课件端 => 课程视频节点(播放中点击暂停，视频暂停 event_params)
    /// </summary>
    public const string learning_class_video_pause = "learning_class_video_pause";

    /// <summary>
    /// 课件端 => 课程视频节点(-10s点击)
    /// </summary>
    public const string learning_class_video_back_10s_click = "learning_class_video_back_10s_click";

    /// <summary>
    /// 课件端 => 课程视频节点(高清按钮点击)
    /// </summary>
    public const string learning_class_video_definition_click = "learning_class_video_definition_click";

    /// <summary>
    /// 课件端 => 课程视频节点(高清选择点击)
    /// </summary>
    public const string learning_class_video_definition_select = "learning_class_video_definition_select";

    /// <summary>
    /// 课件端 => 课程视频节点(提交并判阅空挑战)
    /// </summary>
    public const string learning_class_submit_empty_challenge = "learning_class_submit_empty_challenge";

    /// <summary>
    /// 课件端 => 课程视频节点(分享视频弹窗)
    /// </summary>
    public const string learning_class_shareNode_show = "learning_class_shareNode_show";

    /// <summary>
    /// 课程顺带埋点-unity课件端使用 => 摩顿 课程节点进入【给Web sdk埋点的】
    /// </summary>
    public const string learning_class_morton_node_enter = "learning_class_morton_node_enter";

    /// <summary>
    /// IDE场景-常规=>Python代码运行
    /// 事件参数：
    /// context_runCodeType  运行类型（run：双击运行； exam：对话运行； test：0-0运行）
    /// context_recordResult 运行结果（error：运行报错。空：无报错）
    /// context_errorCode    报错信息主要分为：解析报错，类型报错，其他报错
    /// </summary>
    public const string learning_class_py_runCode = "learning_class_py_runCode";

    /// <summary>
    /// 课件端 => 摩顿天课IDE(Python运行结果)
    /// </summary>
    public const string coding_morton_py_state = "coding_morton_py_state";

    /// <summary>
    /// 课件端 => IDE代码运行结束
    /// </summary>
    public const string learning_class_runcode_finish = "learning_class_runcode_finish";

    /// <summary>
    /// 老师助教提示（收到）
    /// </summary>
    public const string learning_assist_tips_recieve = "learning_assist_tips_recieve";

    /// <summary>
    /// 老师助教提示（查看）
    /// </summary>
    public const string learning_assist_tips_check = "learning_assist_tips_check";

    /// <summary>
    /// IM面板-老师私聊入口（显示时埋点）点击私聊和前两个一样
    /// </summary>
    public const string learning_assist_IM_contactTeacher_showup = "learning_assist_IM_contactTeacher_showup";

    /// <summary>
    /// IM面板-老师私聊入口（点击时埋点）
    /// </summary>
    public const string learning_assist_IM_contactTeacher_click = "learning_assist_IM_contactTeacher_click";

    /// <summary>
    /// 课程小节：提交答案
    /// </summary>
    public const string coding_morton_question_answer_submit = "coding_morton_question_answer_submit";

    /// <summary>
    /// 课程小节：检查关闭答案
    /// </summary>
    public const string coding_morton_question_answer_check = "coding_morton_question_answer_check";

    /// <summary>
    /// 课程小节：切换题目按钮
    /// </summary>
    public const string coding_morton_test_switch_question = "coding_morton_test_switch_question";

    /// <summary>
    /// 课程小节：小测试完成情况
    /// </summary>
    public const string coding_morton_test_finish = "coding_morton_test_finish";

    /// <summary>
    /// 课程小节：单项选择答案点击
    /// </summary>
    public const string coding_morton_test_answer_click = "coding_morton_test_answer_click";

    /// <summary>
    /// 课程小节：将会题题目重做一遍
    /// </summary>
    public const string coding_morton_test_redo_click = "coding_morton_test_redo_click";

    /// <summary>
    /// 个性化打字游戏
    /// </summary>
    public const string coding_major_typing_game_click = "coding_major_typingGame_click";

    /// <summary>
    /// 课程大纲 摩顿课程节点小节完成情况
    /// </summary>
    public const string coding_morton_node_finish = "coding_morton_node_finish";

    /// <summary>
    /// 100分卷 -> 错题本入口点击
    /// </summary>
    public const string coding_questionBank_errBook_click = "coding_questionBank_errBook_click";

    /// <summary>
    /// 100分卷 -> 单元交卷时自动跳出评分详情页
    /// </summary>
    public const string coding_questionBank_information_click = "coding_questionBank_information_click";

    /// <summary>
    /// 100分卷 -> 单元 -> 答题卡交卷弹窗点击
    /// </summary>
    public const string coding_questionBank_unit_answerSheet_submitPopup_click = "coding_questionBank_unit_answerSheet_submitPopup_click";
    /// <summary>
    /// 100分卷 -> 单元 -> 答题卡重新答题弹窗点击
    /// </summary>
    public const string coding_questionBank_unit_answerSheet_reAnswerPopup_click = "coding_questionBank_unit_answerSheet_reAnswerPopup_click";
    /// <summary>
    /// 100分卷 -> 单元 -> 结算弹窗 -> 自动跳题数字按钮 点击
    /// </summary>
    public const string coding_questionBank_unit_completedPopup_numberButton_click = "coding_questionBank_unit_completedPopup_numberButton_click";
    /// <summary>
    /// 100分卷 -> 单元 -> 结算弹窗 -> 题目解析按钮 点击
    /// </summary>
    public const string coding_questionBank_unit_completedPopup_analysisButton_click = "coding_questionBank_unit_completedPopup_analysisButton_click";
    /// <summary>
    /// 100分卷 -> 单元 -> 结算弹窗 -> 退出练习按钮 点击
    /// </summary>
    public const string coding_questionBank_unit_completedPopup_exitButton_click = "coding_questionBank_unit_completedPopup_exitButton_click";
    /// <summary>
    /// 100分卷 -> 单元 -> 结算弹窗 -> 重新答题按钮 点击
    /// </summary>
    public const string coding_questionBank_unit_completedPopup_reAnswerButton_click = "coding_questionBank_unit_completedPopup_reAnswerButton_click";
    /// <summary>
    /// 100分卷 -> 单元 -> 结算弹窗展示
    /// </summary>
    public const string coding_questionBank_unit_completedPopup_show = "coding_questionBank_unit_completedPopup_show";
    /// <summary>
    /// 100分卷-> 查看答题按钮 点击
    /// </summary>
    public const string coding_questionBank_answerRecord_button_click = "coding_questionBank_answerRecord_button_click";
    /// <summary>
    /// 100分卷-> 查看答题记录弹窗展示
    /// </summary>
    public const string coding_questionBank_answerRecord_popup_show = "coding_questionBank_answerRecord_popup_show";
    /// <summary>
    /// 100分卷-> 查看答题记录弹窗 -> 某一行题目查看按钮点击
    /// </summary>
    public const string coding_questionBank_answerRecord_popup_list_click = "coding_questionBank_answerRecord_popup_list_click";
    /// <summary>
    /// 判断题进度引导页-展示
    /// </summary>
    public const string coding_learning_testing_questions_show = "coding_learning_testing_questions_show";
    /// <summary>
    /// 判断题进度引导页-开始做题
    /// </summary>
    public const string coding_learning_testing_questions_start_click = "coding_learning_testing_questions_start_click";

    /// <summary>
    /// 硬件连接按钮点击
    /// </summary>
    public const string coding_hardware_connect_button_click = "coding_hardware_connect_button_click";

    /// <summary>
    /// 硬件连接结果
    /// </summary>
    public const string coding_hardware_connect_result = "coding_hardware_connect_result";

    /// <summary>
    /// 下载按钮点击
    /// </summary>
    public const string coding_hardware_download_button_click = "coding_hardware_download_button_click";

    /// <summary>
    /// 固件下载结果
    /// </summary>
    public const string coding_hardware_download_result = "coding_hardware_download_result";

    /// <summary>
    /// 云端编译结果
    /// </summary>
    public const string coding_hardware_severCompilation_result = "coding_hardware_severCompilation_result";

    /// <summary>
    /// 编译弹窗取消操作：取消编译
    /// </summary>
    public const string coding_hardware_severCompilation_cancel = "coding_hardware_severCompilation_cancel";

    /// <summary>
    /// 固件下载弹窗取消下载
    /// </summary>
    public const string coding_hardware_download_cancel = "coding_hardware_download_cancel";

    /// <summary>
    /// 硬件连接错误
    /// </summary>
    public const string coding_hardware_error = "coding_hardware_error";

    /// <summary>
    /// 当前点阵屏与app断开连接弹窗出现时
    /// </summary>
    public const string coding_hardware_disconnected_popup_show = "coding_hardware_disconnected_popup_show";

    /// <summary>
    /// app询问用户是否连接，用户点击弹窗按钮
    /// </summary>
    public const string coding_hardware_disconnected_popup_click = "coding_hardware_disconnected_popup_click";

    ///<summary>
    /// 当前设备没有最新代码引导弹窗出现时
    /// </summary>

    public const string coding_hardware_runnable_popup_show = "coding_hardware_runnable_popup_show";

    /// <summary>
    /// 当前设备没有最新代码引导弹窗答题按钮
    /// </summary>
    public const string coding_hardware_runnable_popup_click = "coding_hardware_runnable_popup_click";

    /// <summary>
    /// 硬件连接发起建立连接请求
    /// </summary>
    public const string coding_hardware_connect_start = "coding_hardware_connect_start";

    /// <summary>
    /// 检查硬件是否在线结果
    /// </summary>
    public const string coding_hardware_check_online_result = "coding_hardware_check_online_result";

    /// <summary>
    /// wifi配网开始
    /// </summary>
    public const string coding_hardware_set_up_wifi_start = "coding_hardware_set_up_wifi_start";

    /// <summary>
    /// wifi配网结果
    /// </summary>
    public const string coding_hardware_set_up_wifi_result = "coding_hardware_set_up_wifi_result";
    /// <summary>
    /// WEB→100分卷→单元→编程题提交答案展示-结果-播放讲解视频按钮点击
    /// </summary>
    public const string coding_questionBank_unit_programmingQuestion_analyzeVideoButton_click = "coding_questionBank_unit_programmingQuestion_analyzeVideoButton_click";
    /// <summary>
    /// WEB→100分卷→单元→编程题提交答案展示-结果-播放讲解视频弹窗展示
    /// </summary>
    public const string coding_questionBank_unit_programmingQuestion_analyzeVideoPopup_show = "coding_questionBank_unit_programmingQuestion_analyzeVideoPopup_show";
    /// <summary>
    /// WEB→100分卷→单元→编程题提交答案展示-结果-关闭视频弹窗
    /// </summary>
    public const string coding_questionBank_unit_programmingQuestion_analyzeVideoPopup_close = "coding_questionBank_unit_programmingQuestion_analyzeVideoPopup_close";
    /// <summary>
    /// WEB→100分卷→单元→编程题提交答案展示-结果-提示学员用讲解视频弹窗展示
    /// </summary>
    public const string coding_questionBank_unit_programmingQuestion_analyzeVideoGuide_show = "coding_questionBank_unit_programmingQuestion_analyzeVideoGuide_show";
    /// <summary>
    /// WEB→100分卷→单元→编程题提交答案展示-结果-提示学员用讲解视频弹窗点击
    /// </summary>
    public const string coding_questionBank_unit_programmingQuestion_analyzeVideoGuide_click = "coding_questionBank_unit_programmingQuestion_analyzeVideoGuide_click";
    /// <summary>
    /// 'WEB→S3（摩顿课程）→exam模式→题目完成按钮点击'
    /// </summary>
    public const string coding_morton_s3_exam_doneButton_click = "coding_morton_s3_exam_doneButton_click";

    /// <summary>
    /// 自动开始
    /// </summary>
    public const string coding_questionBank_startButtonTrack = "coding_questionBank_unit_programmingQuestion_startButton_click";
    /// <summary>
    /// 参考答案
    /// </summary>
    public const string coding_question_CorrectAnswerBtnTrack = "coding_questionBank_unit_programmingQuestion_standardAnswerButton_click";
    /// <summary>
    /// 调取学员作业
    /// </summary>
    public const string coding_questionBank_MyCodeBtnTrack = "coding_questionBank_unit_programmingQuestion_myCodeButton_click";
    /// <summary>
    /// OJ/程序题环节OJ按钮被点击
    /// </summary>
    public const string coding_questionBank_OJButton_click = "coding_questionBank_OJButton_click";

    /// <summary>
    /// OJ/程序题环节OJ按钮出现
    /// </summary>
    public const string coding_questionBank_OJButton_show = "coding_questionBank_OJButton_show";
    /// <summary>
    /// IDE场景-进入打字游戏
    /// </summary>
    public const string learning_class_typing_enter = "learning_class_typing_enter";
    /// <summary>
    /// IDE场景-退出打字游戏
    /// </summary>
    public const string learning_class_typing_exit = "learning_class_typing_exit";
    /// <summary>
    /// IDE场景-打字游戏暂停界面显示
    /// </summary>
    public const string learning_class_typing_pause_show = "learning_class_typing_pause_show";
    /// <summary>
    /// IDE场景-打字游戏暂停界面继续按钮点击
    /// </summary>
    public const string learning_class_typing_pause_continue_click = "learning_class_typing_pause_continue_click";
    /// <summary>
    /// IDE场景-打字游戏当前关卡结束
    /// </summary>
    public const string learning_class_typing_PassAcct = "learning_class_typing_PassAcct";
    /// <summary>
    /// IDE场景-打字游戏进入下一关卡
    /// </summary>
    public const string learning_class_typing_nextnode_click = "learning_class_typing_nextnode_click";
    /// <summary>
    /// IDE场景-打字游戏生命条完全损耗，当前关卡失败弹窗展示
    /// </summary>
    public const string learning_class_typing_restart_show = "learning_class_typing_restart_show";
    /// <summary>
    /// IDE场景-打字游戏重来按钮点击
    /// </summary>
    public const string learning_class_typing_restart_click = "learning_class_typing_restart_click";
    /// <summary>
    /// IDE场景-打字游戏键盘敲下某个按键
    /// </summary>
    public const string learning_class_typing_KeyDown = "learning_class_typing_KeyDown";
    /// <summary>
    /// IDE场景-打字游戏开始游戏
    /// </summary>
    public const string learning_class_typing_start = "learning_class_typing_start";
    /// <summary>
    /// 退出直播
    /// </summary>
    public const string coding_live_leave = "coding_live_leave";
    /// <summary>
    /// 快捷互动点击
    /// </summary>
    public const string quick_interact_click = "quick_interact_click";
    /// <summary>
    /// 口语练习-发声题预备时长开始（ 题红色不可交互状态变为可交互状态（点击开始作答按钮后））
    /// </summary>
    public const string learning_class_audioQuestion_preparationShow = "learning_class_audioQuestion_preparationShow";
    /// <summary>
    /// 开始作答
    /// </summary>
    public const string learning_class_audioQuestion_startAnswering_click = "learning_class_audioQuestion_startAnswering_click";
    /// <summary>
    /// 播放/暂停音频音频播放器按钮
    /// </summary>
    public const string learning_class_audioQuestion_audioPlay_click = "learning_class_audioQuestion_audioPlay_click";
    /// <summary>
    /// 开始录制点击
    /// </summary>
    public const string learning_class_audioQuestion_audioRecord_start_click = "learning_class_audioQuestion_audioRecord_start_click";
    /// <summary>
    /// 录制进行中,录制完成点击
    /// </summary>
    public const string learning_class_audioQuestion_audioRecord_finish_click = "learning_class_audioQuestion_audioRecord_finish_click";
    /// <summary>
    /// 录制中状态,完成录制状态,播放中
    /// </summary>
    public const string learning_class_audioQuestion_audioRecord_state_click = "learning_class_audioQuestion_audioRecord_state_click";
    /// <summary>
    /// 播放作品按钮
    /// </summary>
    public const string learning_class_audioQuestion_playWork_click = "learning_class_audioQuestion_playWork_click";
    /// <summary>
    /// 再试一次
    /// </summary>
    public const string learning_class_audioQuestion_tryAgain_click = "learning_class_audioQuestion_tryAgain_click";
    /// <summary>
    /// 题目退出
    /// </summary>
    public const string learning_class_audioQuestion_exit = "learning_class_audioQuestion_exit";
    /// <summary>
    /// 规定时间未开始作答弹窗 | 音频播放器什么时候播放不清楚
    /// </summary>
    public const string learning_class_audioQuestion_tipsShow = "learning_class_audioQuestion_tipsShow";
    /// <summary>
    /// 课程小结：回顾按钮发放
    /// </summary>
    public const string coding_morton_review_button_show = "coding_morton_review_button_show";
    /// <summary>
    /// 课程小节：回顾按钮点击
    /// </summary>
    public const string coding_morton_review_button_click = "coding_morton_review_button_click";
    /// <summary>
    /// 课程小节：自由问答发放
    /// </summary>
    public const string coding_morton_question_tips_show = "coding_morton_question_tips_show";
    /// <summary>
    /// 课程小节：自由问答点击
    /// </summary>
    public const string coding_morton_question_tips_check = "coding_morton_question_tips_check";
    /// <summary>
    /// 课程小结：问题按钮点击
    /// </summary>
    public const string coding_morton_question_stem_click = "coding_morton_question_stem_click";
    /// <summary>
    /// 课程小结：-问题-查看解析 点击
    /// </summary>
    public const string coding_morton_question_show_button_click = "coding_morton_question_show_button_click";
    /// <summary>
    /// 课程小结：-检查一下-发放
    /// </summary>
    public const string coding_morton_voice_button_show = "coding_morton_voice_button_show";
    /// <summary>
    /// 课程小结：-检查一下-点击
    /// </summary>
    public const string coding_morton_voice_button_click = "coding_morton_voice_button_click";
    /// <summary>
    /// 首页任务模块曝光
    /// </summary>
    public const string homepage_task_module_expose = "homepage_task_module_expose";

    /// <summary>
    /// 首页内，任务卡片被点击
    /// </summary>
    public const string task_card_click = "task_card_click";

    /// <summary>
    /// 课件端课程开始
    /// </summary>
    public const string task_start = "task_start";

    /// <summary>
    /// 课件端课程退出
    /// </summary>
    public const string task_exit = "task_exit";

    /// <summary>
    /// 任务课程全部完成率
    /// </summary>
    public const string task_complete = "task_complete";

    /// <summary>
    /// 补课模块曝光
    /// </summary>
    public const string makeup_module_expose = "makeup_module_expose";

    /// <summary>
    /// 拓展模块曝光
    /// </summary>
    public const string extension_module_expose = "extension_module_expose";

    /// <summary>
    /// 拓展入口点击
    /// </summary>
    public const string extension_entry_click = "extension_entry_click";
    /// <summary>
    /// 课程退出确认弹窗显示
    /// </summary>
    public const string coding_class_exit_window_show = "coding_class_exit_window_show";
    /// <summary>
    /// 课程退出确认返回或退出
    /// </summary>
    public const string coding_class_exit_window_click = "coding_class_exit_window_click";
    /// <summary>
    /// 答案在写入前的最后一刻将所有分支的数据上报给sensorsdata（用于和判分数据进行对比）
    /// </summary>
    public const string u3d_judge_branchdata_detail = "u3d_judge_branchdata_detail";

    /// <summary>
    /// C++-调试按钮出现
    /// </summary>
    public const string learning_class_cpp_debugmode_show = "learning_class_cpp_debugmode_show";
    /// <summary>
    /// C++-调试按钮点击
    /// </summary>
    public const string learning_class_cpp_debugmode_click = "learning_class_cpp_debugmode_click";
    /// <summary>
    /// C++-单步运行按钮点击
    /// </summary>
    public const string learning_class_cpp_debugmode_run = "learning_class_cpp_debugmode_run";
    /// <summary>
    /// C++-执行下一步按钮点击
    /// </summary>
    public const string learning_class_cpp_debugmode_step = "learning_class_cpp_debugmode_step";

    /// <summary>
    /// 设备监测-语音点播（播放成功）
    /// </summary>
    public const string coding_hardware_ai_tts_play = "coding_hardware_ai_tts_play";
    /// <summary>
    /// 设备监测-表情展示
    /// </summary>
    public const string coding_hardware_ai_emoji_show = "coding_hardware_ai_emoji_show";
    /// <summary>
    /// 设备监测-发起对话请求
    /// </summary>
    public const string coding_hardware_ai_chat_start = "coding_hardware_ai_chat_start";
    /// <summary>
    /// 设备监测-多轮对话结果返回
    /// </summary>
    public const string coding_hardware_ai_chat_result = "coding_hardware_ai_chat_result";
    /// <summary>
    /// 设备监测-语音识别结果
    /// </summary>
    public const string coding_hardware_ai_voice_recognition_result = "coding_hardware_ai_voice_recognition_result";
    /// <summary>
    /// 设备监测-手势识别结果
    /// </summary>
    public const string coding_hardware_ai_gesture_recognition_result = "coding_hardware_ai_gesture_recognition_result";
    /// <summary>
    /// 设备监测-表情识别结果
    /// </summary>
    public const string coding_hardware_ai_facial_action_recognition_result = "coding_hardware_ai_facial_action_recognition_result";
    /// <summary>
    /// 设备监测-人脸识别结果
    /// </summary>
    public const string coding_hardware_ai_face_recognition_result = "coding_hardware_ai_face_recognition_result";
    /// <summary>
    /// 设备监测-人脸注册结果
    /// </summary>
    public const string coding_hardware_ai_face_registration_submit_result = "coding_hardware_ai_face_registration_submit_result";
    /// <summary>
    /// P4伴宠-扫码下载弹窗发放⻚面弹窗出发效率
    /// </summary>
    public const string coding_hardware_aidog_qrcode_popup_show = "coding_hardware_aidog_qrcode_popup_show";

    /// <summary>
    /// error_trackxz IDE内运行按钮运行出现敏感词过滤
    /// </summary>
    public const string coding_morton_ide_sensitive_word_error = "coding_morton_ide_sensitive_word_error";

    /// <summary>
    /// error_trackxz IDE内相机不可用时的error埋点
    /// </summary>
    public const string coding_morton_ide_camera_unavailable = "coding_morton_ide_camera_unavailable";

    /// <summary>
    /// error_trackxz IDE内麦克风不可用时的error埋点
    /// </summary>
    public const string coding_morton_ide_mic_unavailable = "coding_morton_ide_mic_unavailable";

    /// <summary>
    /// 代码文件-进入代码查错
    /// </summary>
    public const string learning_codeFindfault_code_click = "learning_codeFindfault_code_click";
    #endregion

    /// <summary>
    /// 后台缓存达到阈值1000条
    /// </summary>
    public const int MORTON_LEARNING_EVENT_CACHE_FULL = 1001;
    /// <summary>
    /// 加载IDE项目失败
    /// </summary>
    public const int IDE_PROJECT_LOAD_FAIL = 2001;
    /// <summary>
    /// 无法获取作业数据
    /// </summary>
    public const int IDE_PROJECT_DATA_GET_FAIL = 2002;
    /// <summary>
    /// OSS上传失败
    /// </summary>
    public const int IDE_PROJECT_UPLOAD_OSS_FAIL = 2003;
    /// <summary>
    /// 课程小节：提交作业失败
    /// </summary>
    public const int IDE_PROJECT_SUBMIT_HOMEWORK_FAIL = 2004;
    /// <summary>
    /// 课程小节：获取舞台截图错误
    /// </summary>
    public const int IDE_PROJECT_GET_CAPTURE_SCREEN_FAIL = 2005;
    /// <summary>
    /// 课程小节：Morton OnRegister or script监听失败
    /// </summary>
    public const int IDE_PROJECT_MORTON_ONREGISTER_FAIL = 2006;
    /// <summary>
    /// 课程小节：项目构建Build 出现失败场景
    /// </summary>
    public const int IDE_PROJECT_BUILD_HOMEWORK_FAIL = 2007;
    /// <summary>
    /// 项目出现未知错误
    /// </summary>
    public const int IDE_PROJECT_UNKNOWN_FAIL = 2009;
    /// <summary>
    /// 本地提交作业出现未知错误
    /// </summary>
    public const int IDE_PROJECT_SUBMIT_UNKNOWN_FAIL = 2010;


    /// <summary>
    /// 视频播放异常 使用NTK
    /// </summary>
    public const int VIDEO_PLAY_ERROR_USING_NTK = 3001;

    /// <summary>
    /// 视频播放异常 没有使用NTK
    /// </summary>
    public const int VIDEO_PLAY_ERROR_WITHOUT_NTK = 3002;

    /// <summary>
    /// 视频播放异常 从NTK模式变化Native模式
    /// </summary>
    public const int VIDEO_PLAY_ERROR_CHANGE_FROM_AVPRO_TO_NATIVE = 3003;

    /// <summary>
    /// 视频播放异常 从Native变回NTK模式
    /// </summary>
    public const int VIDEO_PLAY_ERROR_CHANGE_FROM_NATIVE_TO_AVPRO = 3004;

    #region 上传OSS
    /// <summary>
    /// 阿里SDK OSS上传失败
    /// </summary>
    public const int OSS_SDK_UPLOAD_FAIL_ALIYUN = 4001;
    /// <summary>
    /// 阿里SDK OSS上传超时
    /// </summary>
    public const int OSS_SDK_UPLOAD_TIMEOUT_ALIYUN = 4002;
    /// <summary>
    /// 腾讯SDK OSS上传失败
    /// </summary>
    public const int OSS_SDK_UPLOAD_FAIL_TENCENT = 4003;
    /// <summary>
    /// 腾讯SDK OSS上传超时
    /// </summary>
    public const int OSS_SDK_UPLOAD_TIMEOUT_TENCENT = 4004;
    /// <summary>
    /// SDK OSS上传成功
    /// </summary>
    public const int OSS_SDK_UPLOAD_SUCCES = 4010;

    /// <summary>
    /// OSS http上传失败 同步系统时间失败
    /// </summary>
    public const int OSS_HTTP_UPLOAD_SYNC_TIME_FAIL = 5001;
    /// <summary>
    /// OSS http上传失败 获取阿里token接口失败
    /// </summary>
    public const int OSS_HTTP_UPLOAD_GET_ALI_TOKEN_FAIL = 5002;
    /// <summary>
    /// OSS http上传失败 阿里 上传http接口 获取数据流失败
    /// </summary>
    public const int OSS_HTTP_ALI_UPLOAD_GET_HTTP_REQUEST_STREAM_FAIL = 5003;
    /// <summary>
    /// Ali HTTP upload codes run from 5003 to 5006 for failures, with 5051 for success and 5052 for
    /// exception. The Tencent set mirrors this at 5007–5010 and 5061/5062. Keep the two sets
    /// disjoint so a code alone identifies the provider.
    /// </summary>
    public const int OSS_HTTP_ALI_UPLOAD_HTTP_REQUEST_FAIL = 5004;
    /// <summary>
    /// The Ali HTTP upload did not finish within the wait time.
    /// </summary>
    public const int OSS_HTTP_ALI_UPLOAD_WAIT_OUTTIME_FAIL = 5005;
    /// <summary>
    /// The Ali HTTP upload had no data to send.
    /// </summary>
    public const int OSS_HTTP_ALI_UPLOAD_DATA_NULL = 5006;
    /// <summary>
    /// Success codes for HTTP uploads sit in the 50x1 band (5051 Ali, 5061 Tencent), away from the
    /// failure codes. Passed to PushResult, they are sent as context_errorCode because only 0 and
    /// 200 are treated as no-error.
    /// </summary>
    public const int OSS_HTTP_ALI_UPLOAD_SUCCESS = 5051;
    /// <summary>
    /// An exception was thrown during the Ali HTTP upload, as distinct from the request itself
    /// failing (5004).
    /// </summary>
    public const int OSS_HTTP_ALI_UPLOAD_EXCEPTION = 5052;
    /// <summary>
    /// OSS http上传失败 腾讯 上传http接口 获取数据流失败
    /// </summary>
    public const int OSS_HTTP_TX_UPLOAD_GET_HTTP_REQUEST_STREAM_FAIL = 5007;
    /// <summary>
    /// Tencent counterpart of 5004. It is offset by 4 from the Ali failure code for the same step.
    /// </summary>
    public const int OSS_HTTP_TX_UPLOAD_HTTP_REQUEST_FAIL = 5008;
    /// <summary>
    /// Tencent counterpart of 5005, the upload wait running out.
    /// </summary>
    public const int OSS_HTTP_TX_UPLOAD_WAIT_OUTTIME_FAIL = 5009;
    /// <summary>
    /// Tencent counterpart of 5006, no data to send. Note that 5010 is this failure, while 4010 is
    /// the SDK upload success code, so the thousands digit decides the meaning.
    /// </summary>
    public const int OSS_HTTP_TX_UPLOAD_DATA_NULL = 5010;
    /// <summary>
    /// Tencent HTTP upload success, the counterpart of 5051.
    /// </summary>
    public const int OSS_HTTP_TX_UPLOAD_SUCCESS = 5061;
    /// <summary>
    /// Tencent HTTP upload exception, the counterpart of 5052.
    /// </summary>
    public const int OSS_HTTP_TX_UPLOAD_EXCEPTION = 5062;
    #endregion

    #region 课件-老师IM面板点击收集
    /// <summary>
    /// 老师IM面板-离线状态点击
    /// </summary>
    public const string app_learning_assist_IM_contactTeacher_offline_click = "app_learning_assist_IM_contactTeacher_offline_click";

    /// <summary>
    /// 老师IM面板-关闭按钮点击
    /// </summary>
    public const string app_learning_assist_IM_contactTeacher_close = "app_learning_assist_IM_contactTeacher_close";

    /// <summary>
    /// 老师IM面板-emoji按钮点击
    /// </summary>
    public const string app_learning_assist_IM_emoji_click = "app_learning_assist_IM_emoji_click";

    /// <summary>
    /// 老师IM面板-emoji选中上报
    /// </summary>
    public const string app_learning_assist_IM_emojiChoice_click = "app_learning_assist_IM_emojiChoice_click";

    /// <summary>
    /// 老师IM面板-输入框被点击-用户要输入文字
    /// </summary>
    public const string app_learning_assist_IM_words_click = "app_learning_assist_IM_words_click";

    /// <summary>
    /// 老师IM面板-文字输入后点击发送按钮
    /// </summary>
    public const string app_learning_assist_IM_wordsSend_click = "app_learning_assist_IM_wordsSend_click";

    /// <summary>
    /// 老师IM面板-截图按钮点击-在线发送
    /// </summary>
    public const string app_learning_assist_IM_screenshotSend_click = "app_learning_assist_IM_screenshotSend_click";

    /// <summary>
    /// 老师IM面板-录音按钮点击
    /// </summary>
    public const string app_learning_assist_IM_record_click = "app_learning_assist_IM_record_click";

    /// <summary>
    /// 老师IM面板-按住按钮开始说话
    /// </summary>
    public const string app_learning_assist_IM_recordStart_click = "app_learning_assist_IM_recordStart_click";

    /// <summary>
    /// 老师IM面板-语音上传结果
    /// </summary>
    public const string app_learning_assist_IM_recordSend_result = "app_learning_assist_IM_recordSend_result";

    /// <summary>
    /// 老师IM面板-重发按钮点击
    /// </summary>
    public const string app_learning_assist_IM_resend_click = "app_learning_assist_IM_resend_click";

    /// <summary>
    /// 老师IM面板-消息接收
    /// </summary>
    public const string app_learning_assist_IM_msgReceive = "app_learning_assist_IM_msgReceive";

    /// <summary>
    /// 老师IM面板-图片打开
    /// </summary>
    public const string app_learning_assist_IM_pictureOpen_click = "app_learning_assist_IM_pictureOpen_click";

    /// <summary>
    /// 老师IM面板-语音试听
    /// </summary>
    public const string app_learning_assist_IM_voiceListen_click = "app_learning_assist_IM_voiceListen_click";
    #endregion

    /// <summary>
    /// 点击NPC模型上报
    /// </summary>
    public const string click_npc = "click_npc";

    /// <summary>
    /// 点击spine
    /// </summary>
    public const string click_spine = "click_spine";
    /// <summary>
    /// 点击spine之后重置
    /// </summary>
    public const string reset_spine_click = "reset_spine_click";

    /// <summary>
    /// IDE H5引导弹窗 展示
    /// </summary>
    public const string coding_learning_H5_show = "coding_learning_H5_show";

    /// <summary>
    /// IDE H5引导弹窗 关闭
    /// </summary>
    public const string coding_learning_H5_close = "coding_learning_H5_close";


    #region 落地课埋点
    /// <summary>
    /// 页面展示
    /// </summary>
    public const string page_show = "page_show";
    /// <summary>
    /// 元素展示
    /// </summary>
    public const string element_show = "element_show";
    /// <summary>
    /// 元素点击
    /// </summary>
    public const string element_click = "element_click";
    /// <summary>
    /// 任务推送
    /// </summary>
    public const string request_service = "request_service";
    #endregion

    /// <summary>
    /// 点击观看直播
    /// </summary>
    public const string learning_live_watchlive = "learning_live_watchlive";
    /// <summary>
    /// 点击观看回放
    /// </summary>
    public const string learning_live_watchreplay = "learning_live_watchreplay";
    /// <summary>
    /// 点击按钮返回
    /// </summary>
    public const string learning_live_watchreplay_time = "learning_live_watchreplay_time";
    /// <summary>
    /// 直播退出判断是否成功过课
    /// </summary>
    public const string learning_live_watchlive_time = "learning_live_watchlive_time";
    /// <summary>
    /// 点击课外课直播入口按钮
    /// </summary>
    public const string u3d_learning_live_entrance_click = "u3d_learning_live_entrance_click";
    /// <summary>
    /// 地区列表点击
    /// </summary>
    public const string u3d_loginPage_areaCodeList_click = "u3d_loginPage_areaCodeList_click";
    /// <summary>
    /// 地区列表内点击某个国家
    /// </summary>
    public const string u3d_loginPage_areaCode_click = "u3d_loginPage_areaCode_click";
    /// <summary>
    /// 课外课重构付费弹窗后，该工作室未学习课程在工作室弹窗上展示。
    /// </summary>
    public const string coding_major_getCoursePage_show = "coding_major_getCoursePage_show";
    /// <summary>
    /// 登录页打点
    /// </summary>
    public const string coding_loginPage_getCourseBanner_show = "coding_loginPage_getCourseBanner_show";
    /// <summary>
    /// 任务结束打点
    /// </summary>
    public static void PushResult(string eventName, int resCode = 0)
    {
        // Sent as context_recordResult. Nothing in this method assigns it, so every PushResult
        // call sends the same value for that property.
        string temp = string.Empty;
        // Stays empty for the success codes. The event still always carries both properties, so
        // consumers see the keys whatever the result.
        string resValue = string.Empty;

        // Both 0 (the default) and 200 (HTTP OK) count as success and leave context_errorCode
        // empty. For example, PushResult(name) and PushResult(name, 200) both send "", while
        // PushResult(name, 2003) sends "2003". Negative codes are not filtered and are sent as
        // text, for example "-1".
        if (resCode == 0 || resCode == 200)
        {

        }
        else
        {
            // The code is sent as a string, not a number, so the backend property is text. A code
            // of 404 arrives as "404".
            resValue = resCode.ToString();
        }
        // tempDic is one static dictionary shared by every call. Clearing it first keeps keys from
        // an earlier call out of this event, and Add would otherwise throw on the duplicate keys
        // added below. Its contents are only meaningful until the next PushResult.
        tempDic.Clear();
        // The two Add calls rely on the Clear above. Adding a key twice in one call throws
        // ArgumentException.
        tempDic.Add(PropertiesName.context_recordResult, temp);
        tempDic.Add(PropertiesName.context_errorCode, resValue);
        // The shared dictionary is passed straight to the SDK and refilled on the next call.
        // Anything that keeps a reference to it after Track returns sees later values.
        SensorsDataAPI.Track(eventName, tempDic);
    }

    /// <summary>
    /// Property keys sent with events. The values must match the names configured in the analytics
    /// backend, just like the event names.
    /// </summary>
    public class PropertiesName
    {
        /// <summary>
        /// Holds the numeric result code as text, or an empty string when PushResult treats the
        /// result as success (0 or 200).
        /// </summary>
        public const string context_errorCode = "context_errorCode";

        /// <summary>
        /// Run-result property. The event-name docs above describe "error" for a failed run and an
        /// empty value for no error.
        /// </summary>
        public const string context_recordResult = "context_recordResult";

        /// <summary>
        /// Key under which an event can carry a uuid. PushResult never sets it.
        /// </summary>
        public const string uuid = "uuid";

        /// <summary>
        /// Teacher status property key. PushResult never sets it.
        /// </summary>
        public const string context_teacherStatus = "context_teacherStatus";
    }

    /// <summary>
    /// Reused by PushResult to avoid allocating a dictionary per event. Because it is shared and
    /// mutable, every use must clear it first.
    /// </summary>
    private static Dictionary<string, object> tempDic = new Dictionary<string, object>();

    /// <summary>
    /// Starts at -1. Nothing shown here reads or writes it.
    /// </summary>
    private static float _time = -1;

    /// <summary>
    /// Start times keyed by timer name, in seconds since startup. Each key holds only the latest
    /// start, so overlapping measurements need distinct keys.
    /// </summary>
    private static Dictionary<string, float> timerDic = new Dictionary<string, float>();

    /// <summary>
    /// Starting a key that is already running overwrites its start time, because the indexer
    /// replaces the value instead of throwing like Add. The default key "comm" is shared by every
    /// caller that omits a key.
    /// </summary>
    public static void StartTimer(string key = "comm")
    {
        // realtimeSinceStartup keeps counting while the game is paused or timeScale changes. That
        // makes it wall-clock-like time, in seconds, as a float.
        timerDic[key] = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Returns seconds since StartTimer for the same key, for example a start at 12.5 and a stop at
    /// 15.0 returns 2.5. The entry is not removed, so stopping again later measures from the same
    /// start. If the key was never started, TryGetValue leaves time at 0 and the result is the
    /// whole time since startup.
    /// </summary>
    public static float StopTimer(string key = "comm")
    {
        // The return value of TryGetValue is ignored. A missing key is indistinguishable from a
        // timer started at time 0.
        timerDic.TryGetValue(key, out float time);
        // The result is never negative for a started key, because realtimeSinceStartup only
        // increases. Float precision drops as the app runs longer, so very long sessions give
        // coarser durations.
        return Time.realtimeSinceStartup - time;
    }
}
