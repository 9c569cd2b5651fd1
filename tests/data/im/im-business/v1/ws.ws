every 15 {"type": "Heartbeat", "body": {}}
on "txtMsg" after 1 {"type": "MessageFlow", "body": {"cmd": "start", "content": {"message_id": "ai-501-1"}}}
{"type": "MessageFlow", "body": {"cmd": "message", "content": {"message_id": "ai-501-1", "chunk": "Hi! The brightest star "}}}
{"type": "MessageFlow", "body": {"cmd": "message", "content": {"message_id": "ai-501-1", "chunk": "in the night sky is Sirius."}}}
{"type": "MessageFlow", "body": {"cmd": "end", "content": {"message_id": "ai-501-1", "show_leave_msg": false}}}
